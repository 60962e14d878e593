// Stands in for Android.App.NotificationManager (Mono.Android): notifications and channels are kept by
// ActivityLauncher (Notifications, NotificationChannels).
namespace Android.App
{
    public class NotificationManager : Java.Lang.Object
    {
        public void Cancel(int id)
        {
            ActivityLauncher.CancelNotification(id);
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            ActivityLauncher.SetNotificationChannel(channel.Id, channel);
        }

        public void DeleteNotificationChannel(string channelId)
        {
            ActivityLauncher.SetNotificationChannel(channelId, null);
        }
    }
}
