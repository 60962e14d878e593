// Stand-in for the Plugin.FirebasePushNotification package: a notification the user opened, with its data.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }
}
