/*
 * Reports screen width, height and density from the application context's display metrics,
 * returning 0 when resources are unavailable.
 */
using Android.App;
using TeltaVia.Services.DisplayInfo;

namespace TeltaVia.Droid.Services.DisplayInfo
{
    public class DisplayInfo : IDisplayInfo
    {
        public int GetDisplayWidth()
        {
            var displayMetrics = Application.Context.Resources?.DisplayMetrics;

            // Pixel counts follow the current orientation.
            return displayMetrics != null ? displayMetrics.WidthPixels : 0;
        }

        public int GetDisplayHeight()
        {
            var displayMetrics = Application.Context.Resources?.DisplayMetrics;

            return displayMetrics != null ? displayMetrics.HeightPixels : 0;
        }

        public int GetDisplayDpi()
        {
            var displayMetrics = Application.Context.Resources?.DisplayMetrics;

            // DensityDpi is an enum whose numeric value is the dpi itself, for example 480 on an
            // xxhdpi screen.
            return displayMetrics != null ? (int) displayMetrics.DensityDpi : 0;
        }
    }
}
