// Stands in for Xamarin.Forms.Platform.Android.ContextExtensions: device-independent units and pixels.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public static class ContextExtensions
    {
        /// <summary>
        /// Not rounded here; Xamarin.Forms rounds the result to whole pixels.
        /// </summary>
        public static double ToPixels(this Context self, double dp)
        {
            return dp * self.Resources.DisplayMetrics.Density;
        }

        public static double FromPixels(this Context self, double pixels)
        {
            return pixels / self.Resources.DisplayMetrics.Density;
        }
    }
}
