// Stands in for Xamarin.Forms.Platform.Android.FlyoutPageRenderer: a drawer holding the flyout and the detail.
using Android.Content;
using AndroidX.DrawerLayout.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class FlyoutPageRenderer : DrawerLayout, IVisualElementRenderer
    {
        public FlyoutPageRenderer(Context context) : base(context)
        {
        }

        public VisualElement Element { get; private set; }

        public void UpdateLayout()
        {
        }

        protected virtual void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
        }
    }
}
