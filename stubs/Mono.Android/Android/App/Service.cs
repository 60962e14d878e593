// Stands in for Android.App.Service (Mono.Android): ActivityLauncher creates it on the first start and delivers
// each start to OnStartCommand on the main thread.
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// Tracks the id of the foreground notification. StartForeground posts it through
    /// ActivityLauncher, and StopForeground cancels it only when asked to remove it.
    /// </summary>
    public abstract class Service : Context
    {
        private int? _foregroundId;

        public bool IsForeground => _foregroundId != null;

        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            ActivityLauncher.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && _foregroundId is int id)
                ActivityLauncher.CancelNotification(id);
            _foregroundId = null;
        }

        public void StopSelf()
        {
            ActivityLauncher.PostStopService(this);
        }
    }
}
