// Stands in for Xamarin.Forms.Platform.Android.FormsViewGroup (FormsViewGroup.dll): the view group renderers build on.
using Android.Content;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsViewGroup : ViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }
}
