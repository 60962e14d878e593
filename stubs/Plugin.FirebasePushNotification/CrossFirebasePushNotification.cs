// Stand-in for the Plugin.FirebasePushNotification package: the phone's push channel.
namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationManager();
    }
}
