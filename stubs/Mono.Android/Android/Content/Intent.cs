// Stands in for Android.Content.Intent (Mono.Android): an action, an optional target class and extras.
using System;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Holds an action, a target type, flags and extras. The extras are created on the first put,
    /// and a getter returns its default when a value is missing or of another type. FilterEquals
    /// compares only the action and the target here, while Android also compares data, type,
    /// categories and package.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        /// <summary>The class the intent is addressed to; null for an implicit intent.</summary>
        public Type ComponentType { get; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>Null until an extra is put, as on Android.</summary>
        public Bundle Extras { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, bool value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, int value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, int[] value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, Bundle value)
        {
            return Put(name, value);
        }

        public Intent PutExtras(Intent src)
        {
            if (src.Extras != null)
                (Extras ??= new Bundle()).PutAll(src.Extras);
            return this;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return Extras?.Get(name) is bool value ? value : defaultValue;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return Extras?.Get(name) is int value ? value : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            return Extras?.Get(name) as string;
        }

        /// <summary>Same action and target: the intents a PendingIntent counts as one (extras do not count).</summary>
        internal bool FilterEquals(Intent other)
        {
            return other != null && Action == other.Action && ComponentType == other.ComponentType;
        }

        private Intent Put(string name, object value)
        {
            (Extras ??= new Bundle()).Put(name, value);
            return this;
        }
    }
}
