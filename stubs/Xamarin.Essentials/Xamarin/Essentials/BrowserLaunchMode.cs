// Stands in for Xamarin.Essentials.BrowserLaunchMode (values as in the package).
namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }
}
