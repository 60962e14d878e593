// Stands in for Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer.
using Android.Content;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// Shows no pages, unlike Xamarin.Forms's renderer.
    /// </summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context)
        {
        }
    }
}
