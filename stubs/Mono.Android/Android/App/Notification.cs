// Stands in for Android.App.Notification (Mono.Android): what a posted notification shows.
namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }

        public string ContentTitle { get; set; }

        public string ContentText { get; set; }

        public PendingIntent ContentIntent { get; set; }

        public bool Ongoing { get; set; }

        public int SmallIcon { get; set; }
    }
}
