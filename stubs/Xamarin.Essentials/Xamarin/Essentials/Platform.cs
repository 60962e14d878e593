// Stands in for Xamarin.Essentials.Platform (Android build): remembers the activity the app initialised it with. A
// start of the app's process begins version tracking anew (the launcher starts the app again in the same process).
// The activity's intents are handed in on resume and as new intents: a shortcut's raises AppActions.OnAppAction once.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        private static Android.Content.Intent _handled;

        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
            VersionTracking.Track();
        }

        public static void OnResume(Activity activity = null)
        {
            OnNewIntent((activity ?? CurrentActivity)?.Intent);
        }

        public static void OnNewIntent(Android.Content.Intent intent)
        {
            if (intent == null || intent == _handled)
                return;
            _handled = intent;
            AppActions.Handle(intent);
        }

        public static class Intent
        {
            public const string ActionAppAction = "XE_APP_ACTION";
        }
    }
}
