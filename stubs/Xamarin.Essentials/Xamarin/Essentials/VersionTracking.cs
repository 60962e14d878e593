// Stands in for Xamarin.Essentials.VersionTracking (Android build): the installed version is the package's (the
// manifest beside the app, else the entry assembly); the versions seen before are kept in the preferences.
using System.Linq;
using Android.App;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private const string VersionsKey = "VersionTracking.Versions";
        private const string BuildsKey = "VersionTracking.Builds";

        private static readonly string SharedName = ActivityLauncher.PackageName + ".xamarinessentials.versiontracking";

        private static bool? _isFirstLaunchForCurrentVersion;

        public static bool IsFirstLaunchForCurrentVersion => _isFirstLaunchForCurrentVersion ?? Track();

        /// <summary>Reads the versions seen before, as the app's process starts, and adds the installed one.</summary>
        internal static bool Track()
        {
            _isFirstLaunchForCurrentVersion = !Seen(VersionsKey, CurrentVersion);
            Seen(BuildsKey, CurrentBuild);
            return _isFirstLaunchForCurrentVersion.Value;
        }

        public static string CurrentVersion => ActivityLauncher.VersionName;

        public static string CurrentBuild => ActivityLauncher.VersionCode;

        /// <summary>Whether the value was in the kept list; it is added when it was not.</summary>
        private static bool Seen(string key, string value)
        {
            var seen = Preferences.Get(key, "", SharedName).Split('|').Where(v => v.Length > 0).ToList();
            if (seen.Contains(value))
                return true;
            seen.Add(value);
            Preferences.Set(key, string.Join("|", seen), SharedName);
            return false;
        }
    }
}
