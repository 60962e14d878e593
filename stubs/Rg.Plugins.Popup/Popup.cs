// Stand-in for the Rg.Plugins.Popup package: the entry the phone's back button goes through; on Android, the activity
// whose window shows the popups (they go when it is destroyed).
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
#if ANDROID
using Android.App;
using Android.Content;
#endif

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
#if ANDROID
        private static Activity _activity;
        private static bool _watching;

        /// <summary>
        /// True while the activity that shows the popups is destroyed and no other has been given.
        /// </summary>
        internal static bool IsWindowGone { get; private set; }

        /// <summary>
        /// The popups are shown in the window of this activity from now on: when it is destroyed they go with it.
        /// </summary>
        public static void Init(Context context)
        {
            _activity = context as Activity;
            IsWindowGone = false;
            if (_watching)
                return;
            _watching = true;
            ((Application)context.ApplicationContext).RegisterActivityLifecycleCallbacks(new ActivityWatcher());
        }
#endif

        /// <summary>
        /// A back press goes to the top popup first: its OnBackButtonPressed returning false
        /// closes it. With no popup shown the handler (the page's own back handling) runs and
        /// false is returned.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var popupNavigation = PopupNavigation.Instance;
            var page = popupNavigation.PopupStack.LastOrDefault();
            if (page == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }

            if (!page.SendBackButtonPressed())
            {
                popupNavigation.RemovePageAsync(page);
            }

            return true;
        }
#if ANDROID

        private sealed class ActivityWatcher : Java.Lang.Object, Application.IActivityLifecycleCallbacks
        {
            public void OnActivityDestroyed(Activity activity)
            {
                if (activity != _activity)
                    return;
                IsWindowGone = true;
                PopupNavigation.Instance.PopAllAsync(false);
            }
        }
#endif
    }
}
