// Stands in for Xamarin.Forms.Platform.Android.Platform: finds an element's renderer; the stand-in phone creates
// none.
namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        public static IVisualElementRenderer GetRenderer(VisualElement bindable)
        {
            return null;
        }
    }
}
