// Stand-in for the Plugin.FirebasePushNotification package: the push channel the app subscribes to.
using System;

namespace Plugin.FirebasePushNotification
{
    public interface IFirebasePushNotification
    {
        /// <summary>
        /// The registration token; null until the channel has one.
        /// </summary>
        string Token { get; }

        void Subscribe(string topic);

        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
    }
}
