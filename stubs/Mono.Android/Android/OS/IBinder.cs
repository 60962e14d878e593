// Stands in for Android.OS.IBinder (Mono.Android): what a bound service hands out.
namespace Android.OS
{
    public interface IBinder
    {
    }
}
