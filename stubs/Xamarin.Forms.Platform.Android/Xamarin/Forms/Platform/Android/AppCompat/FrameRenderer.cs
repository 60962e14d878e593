// Stands in for Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer: a Frame drawn as a card.
using Android.Content;
using AndroidX.CardView.Widget;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// Nothing here sets Element or calls OnElementChanged, as Xamarin.Forms does.
    /// </summary>
    public class FrameRenderer : CardView, IVisualElementRenderer
    {
        public FrameRenderer(Context context) : base(context)
        {
        }

        public Frame Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        protected CardView Control => this;

        public void UpdateLayout()
        {
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
        }
    }
}
