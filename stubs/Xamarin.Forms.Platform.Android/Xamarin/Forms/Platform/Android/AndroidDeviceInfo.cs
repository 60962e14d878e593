// Stands in for the device info of Xamarin.Forms.Platform.Android: the stand-in phone's screen, held upright.
using Android.Content;
using Android.Util;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The orientation stays portrait here; Xamarin.Forms updates it when the device turns.
    /// </summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private readonly DisplayMetrics _metrics;

        public AndroidDeviceInfo(Context context)
        {
            _metrics = context.Resources.DisplayMetrics;
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / ScalingFactor, _metrics.HeightPixels / ScalingFactor);

        public override double ScalingFactor => _metrics.Density;
    }
}
