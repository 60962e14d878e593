// Stands in for Android.Widget.LinearLayout (Mono.Android).
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }
}
