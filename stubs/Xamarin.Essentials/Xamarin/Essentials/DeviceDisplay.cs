// Stands in for Xamarin.Essentials.DeviceDisplay (Android build): the screen of the application context.
using Android.App;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var metrics = Application.Context.Resources.DisplayMetrics;
                return new DisplayInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
            }
        }
    }
}
