/*
 * Renders MainPage as a flyout page with a transparent scrim, so content behind an open flyout is
 * not dimmed; the colour is set again on every element change.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TeltaVia.Views.MainPage), typeof(TeltaVia.Droid.Renderers.UNFlyoutPageRenderer))]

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

			SetScrimColor(Color.Transparent.ToAndroid());
		}
	}
}
