// Stands in for Android.Util.DisplayMetrics (Mono.Android): the screen of the stand-in phone,
// 1080 x 1920 pixels at 420 dpi (density 2.625).
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 1920;

        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.D420;

        public float Density => (float)DensityDpi / 160f;
    }
}
