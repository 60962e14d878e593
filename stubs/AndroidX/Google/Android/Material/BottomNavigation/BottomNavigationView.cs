// Stands in for Google.Android.Material.BottomNavigation.BottomNavigationView (Xamarin.Google.Android.Material):
// the tab bar of a TabbedPage.
using Android.Content;
using Android.Views;

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : ViewGroup
    {
        public BottomNavigationView(Context context) : base(context)
        {
        }

        public LabelVisibilityMode LabelVisibilityMode { get; set; }
    }
}
