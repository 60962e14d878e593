// Stands in for Xamarin.Forms.Platform.Android.ScrollViewRenderer.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Scrolls nothing and never sets Element, unlike Xamarin.Forms.
    /// </summary>
    public class ScrollViewRenderer : FormsViewGroup, IVisualElementRenderer
    {
        public ScrollViewRenderer(Context context) : base(context)
        {
        }

        public VisualElement Element { get; private set; }

        public void UpdateLayout()
        {
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
        }
    }
}
