/*
 * Maps UNFrame elements to an AppCompat frame renderer that keeps all base behaviour and only sets
 * a fixed elevation on the native view once the element is attached.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TeltaVia.Views.UNFrame), typeof(TeltaVia.Droid.Renderers.UNFrameRenderer))]

namespace TeltaVia.Droid.Renderers
{
	public class UNFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
	{
		public UNFrameRenderer(Android.Content.Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
		{
			base.OnElementChanged(e);

			// Raises every Frame so its shadow shows under AppCompat.
			Control.Elevation = 8;
		}
	}
}
