// Stands in for AndroidX.CardView.Widget.CardView (Xamarin.AndroidX.CardView): a frame with corners and elevation.
using Android.Content;
using Android.Views;

namespace AndroidX.CardView.Widget
{
    public class CardView : ViewGroup
    {
        public CardView(Context context) : base(context)
        {
        }
    }
}
