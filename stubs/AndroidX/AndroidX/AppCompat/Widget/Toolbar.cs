// Stands in for AndroidX.AppCompat.Widget.Toolbar (Xamarin.AndroidX.AppCompat): the navigation bar view.
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }
}
