// Stands in for Android.App.Result (Mono.Android): an activity's result code.
namespace Android.App
{
    public enum Result
    {
        Ok = -1,
        Canceled = 0
    }
}
