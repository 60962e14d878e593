// Stands in for Android.Content.PM.PackageManager (Mono.Android): what the phone knows of the installed app.
namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        /// <summary>The intent the launcher icon starts the app with: its main launcher activity.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var activity = App.ActivityLauncher.MainLauncherActivity;
            return activity != null ? new Intent(App.ActivityLauncher.App, activity).SetAction(Intent.ActionMain) : null;
        }
    }
}
