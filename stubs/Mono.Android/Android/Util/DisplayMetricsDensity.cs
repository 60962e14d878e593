// Stands in for Android.Util.DisplayMetricsDensity (Mono.Android).
namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        D420 = 420
    }
}
