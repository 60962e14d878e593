// Stands in for Android.Widget.SeekBar (Mono.Android).
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context)
        {
        }

        /// <summary>
        /// Not clamped, unlike Android's 0 to Max.
        /// </summary>
        public int Progress { get; set; }
    }
}
