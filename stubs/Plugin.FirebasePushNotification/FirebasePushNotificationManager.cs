// Stand-in for the Plugin.FirebasePushNotification package: keeps the subscribed topics; a test or run delivers the token and notifications.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        private readonly List<string> _topics = new List<string>();

        public string Token { get; private set; }

        public IReadOnlyList<string> Topics => _topics;

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;

        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        public void Subscribe(string topic)
        {
            if (!_topics.Contains(topic))
            {
                _topics.Add(topic);
            }
        }

        /// <summary>
        /// The push service issues a new registration token.
        /// </summary>
        public void RefreshToken(string token)
        {
            Token = token;
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
        }

        /// <summary>
        /// A notification arrives while the app runs.
        /// </summary>
        public void ReceiveNotification(IDictionary<string, object> data)
        {
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
        }

        /// <summary>
        /// The user taps a notification.
        /// </summary>
        public void OpenNotification(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
        }
    }
}
