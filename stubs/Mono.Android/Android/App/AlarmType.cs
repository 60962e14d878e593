// Stands in for Android.App.AlarmType (Mono.Android).
namespace Android.App
{
    public enum AlarmType
    {
        ElapsedRealtime = 3
    }
}
