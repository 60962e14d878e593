// Stands in for Xamarin.FormsGoogleMaps (Xamarin.Forms.GoogleMaps.Android): initialises the maps for the activity.
using Android.App;
using Android.OS;
using Xamarin.Forms.GoogleMaps.Android;

namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        public static bool IsInitialized { get; private set; }

        public static PlatformConfig Config { get; private set; }

        public static void Init(Activity activity, Bundle bundle, PlatformConfig config = null)
        {
            Config = config ?? new PlatformConfig();
            IsInitialized = true;
        }
    }
}
