// Stands in for AndroidX.DrawerLayout.Widget.DrawerLayout (Xamarin.AndroidX.DrawerLayout): the flyout's drawer.
using Android.Content;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }

        /// <summary>The colour that dims the content while the drawer is open.</summary>
        public int ScrimColor { get; private set; }

        public void SetScrimColor(int color)
        {
            ScrimColor = color;
        }
    }
}
