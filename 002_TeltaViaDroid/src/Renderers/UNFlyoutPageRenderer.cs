using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TeltaVia.Droid.Renderers
{
	public class UNFlyoutPageRenderer : FlyoutPageRenderer
	{
		public UNFlyoutPageRenderer(Android.Content.Context context) : base(context)
		{
		}

		protected override void OnElementChanged(VisualElement oldElement, VisualElement newElement)
		{
			base.OnElementChanged(oldElement, newElement);

			// A transparent scrim leaves the page behind an open flyout menu undimmed.
			SetScrimColor(Color.Transparent.ToAndroid());
		}
	}
}
