// Stands in for Xamarin.Essentials.Platform (Android build): remembers the activity the app initialised it with. A
// start of the app's process begins version tracking anew (the launcher starts the app again in the same process).
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
            VersionTracking.Track();
        }
    }
}
