// Stands in for Android.Content.Context (Mono.Android). Every context of the one app shares the phone's state
// (kept by Android.App.ActivityLauncher): broadcasts, services and system services go through the launcher.
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    /// <summary>
    /// Routes broadcasts, service starts, system services and receivers to ActivityLauncher, so
    /// every context shares one state. RegisterReceiver always returns null here, where Android
    /// returns a matching sticky broadcast.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string ShortcutService = "shortcut";

        public AssetManager Assets => ActivityLauncher.Assets;

        public Resources Resources => ActivityLauncher.Resources;

        public Resources.Theme Theme => ActivityLauncher.Theme;

        public string PackageName => ActivityLauncher.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public Context ApplicationContext => Application.Context;

        public void SendBroadcast(Intent intent)
        {
            ActivityLauncher.PostBroadcast(intent);
        }

        public ComponentName StartService(Intent service)
        {
            return ActivityLauncher.PostStartService(service);
        }

        public ComponentName StartForegroundService(Intent service)
        {
            return ActivityLauncher.PostStartService(service);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            return ActivityLauncher.GetSystemService(name);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            ActivityLauncher.RegisterReceiver(this, receiver, filter);
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            ActivityLauncher.UnregisterReceiver(receiver);
        }
    }
}
