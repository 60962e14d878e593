// Stand-in for the Microsoft.AppCenter.Crashes package: crash reporting, which this build sends nowhere.
namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
