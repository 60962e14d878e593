// Stand-in for the Plugin.FirebasePushNotification package: keeps the subscribed topics; a test or run delivers the
// token and notifications. On Android a tapped notification starts (or brings back) the app's launcher activity with
// the notification's data as intent extras, and ProcessIntent with that intent raises OnNotificationOpened.
using System;
using System.Collections.Generic;
#if ANDROID
using System.Linq;
using Android.App;
using Android.Content;
#endif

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
#if ANDROID

        // The extra that marks the intent of a tapped notification.
        private const string OpenedExtra = "Plugin.FirebasePushNotification.Opened";

        private static Context _context;

        /// <summary>
        /// The app's process starts: notifications are shown for the app from now on.
        /// </summary>
        public static void Initialize(Context context, bool resetToken)
        {
            _context = context;
            if (resetToken)
            {
                ((FirebasePushNotificationManager)CrossFirebasePushNotification.Current).Token = null;
            }
        }

        /// <summary>
        /// An intent the activity was started or brought back with: one of a tapped notification raises
        /// OnNotificationOpened with the notification's data.
        /// </summary>
        public static void ProcessIntent(Activity activity, Intent intent)
        {
            var extras = intent?.Extras;
            if (extras == null || !extras.ContainsKey(OpenedExtra))
            {
                return;
            }

            var data = extras.KeySet().Where(key => key != OpenedExtra).ToDictionary(key => key, key => (object)extras.GetString(key));
            var manager = (FirebasePushNotificationManager)CrossFirebasePushNotification.Current;
            manager.OnNotificationOpened?.Invoke(manager, new FirebasePushNotificationResponseEventArgs(data));
        }

        /// <summary>
        /// The user taps a notification: its intent starts the app's launcher activity, or brings back the one
        /// running (the activities above it close).
        /// </summary>
        public void OpenNotification(IDictionary<string, object> data)
        {
            var intent = _context.PackageManager.GetLaunchIntentForPackage(_context.PackageName)
                .SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop)
                .PutExtra(OpenedExtra, true);
            foreach (var pair in data)
            {
                intent.PutExtra(pair.Key, pair.Value?.ToString());
            }

            PendingIntent.GetActivity(_context, 0, intent, PendingIntentFlags.UpdateCurrent).Send();
        }
#endif
    }
}
