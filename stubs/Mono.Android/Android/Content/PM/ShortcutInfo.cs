// Stands in for Android.Content.PM.ShortcutInfo (Mono.Android): an app shortcut the launcher shows, with the intent a
// tap on it starts.
namespace Android.Content.PM
{
    /// <summary>
    /// Builds an immutable shortcut from the id, short label and intent set on the builder. The
    /// context passed to the builder is not kept.
    /// </summary>
    public class ShortcutInfo : Java.Lang.Object
    {
        private ShortcutInfo(string id, string shortLabel, Intent intent)
        {
            Id = id;
            ShortLabel = shortLabel;
            Intent = intent;
        }

        public string Id { get; }

        public string ShortLabel { get; }

        public Intent Intent { get; }

        public class Builder : Java.Lang.Object
        {
            private readonly string _id;
            private string _shortLabel;
            private Intent _intent;

            public Builder(Context context, string id)
            {
                _id = id;
            }

            public Builder SetShortLabel(string shortLabel)
            {
                _shortLabel = shortLabel;
                return this;
            }

            public Builder SetIntent(Intent intent)
            {
                _intent = intent;
                return this;
            }

            public ShortcutInfo Build()
            {
                return new ShortcutInfo(_id, _shortLabel, _intent);
            }
        }
    }
}
