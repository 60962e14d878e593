// Stands in for Android.Content.PM.ShortcutManager (Mono.Android): the app's dynamic shortcuts, which the launcher
// shows (ActivityLauncher.Shortcuts) and starts when tapped.
using System.Collections.Generic;
using Android.App;

namespace Android.Content.PM
{
    public class ShortcutManager : Java.Lang.Object
    {
        internal ShortcutManager()
        {
        }

        /// <summary>Replaces the dynamic shortcuts with these.</summary>
        public bool SetDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList)
        {
            ActivityLauncher.SetShortcuts(shortcutInfoList);
            return true;
        }
    }
}
