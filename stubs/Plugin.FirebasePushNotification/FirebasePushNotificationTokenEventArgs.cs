// Stand-in for the Plugin.FirebasePushNotification package: a new registration token.
using System;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }
}
