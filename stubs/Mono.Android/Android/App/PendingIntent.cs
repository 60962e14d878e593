// Stands in for Android.App.PendingIntent (Mono.Android): a kept intent to broadcast or to start an activity with
// later. The same kind, request code, action and target give the same PendingIntent; UpdateCurrent puts the newest
// extras in it.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly List<PendingIntent> All = new List<PendingIntent>();

        private readonly bool _isActivity;
        private readonly int _requestCode;

        private PendingIntent(bool isActivity, int requestCode, Intent intent)
        {
            _isActivity = isActivity;
            _requestCode = requestCode;
            Intent = intent;
        }

        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(true, requestCode, intent, flags);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(false, requestCode, intent, flags);
        }

        /// <summary>Performs the kept operation, as a tap on the view holding it does.</summary>
        public void Send()
        {
            if (_isActivity)
                ActivityLauncher.PostStartActivity(Intent);
            else
                ActivityLauncher.PostBroadcast(Intent);
        }

        private static PendingIntent Get(bool isActivity, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (All)
            {
                var existing = All.Find(p => p._isActivity == isActivity && p._requestCode == requestCode && p.Intent.FilterEquals(intent));
                if (existing == null)
                {
                    existing = new PendingIntent(isActivity, requestCode, intent);
                    All.Add(existing);
                }
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                {
                    existing.Intent = intent;
                }
                return existing;
            }
        }
    }
}
