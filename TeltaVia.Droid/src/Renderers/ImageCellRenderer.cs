/*
 * Replaces the default Android ImageCell renderer so the cell's image is shown centred at its
 * natural size instead of being scaled.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using TeltaVia.Droid.Renderers;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(ImageCell), typeof(ImageCellRenderer))]

namespace TeltaVia.Droid.Renderers
{
	public class ImageCellRenderer : Xamarin.Forms.Platform.Android.ImageCellRenderer
	{
		protected override Android.Views.View GetCellCore(Xamarin.Forms.Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
		{
			var layoutView = base.GetCellCore(item, convertView, parent, context) as LinearLayout;
			// The image is taken to be the first child of the base layout; anything else leaves
			// the cell unchanged.
			var imageView = layoutView?.GetChildAt(0) as ImageView;

			if (imageView == null)
			{
				return layoutView;
			}

			imageView.SetScaleType(ImageView.ScaleType.Center);

			return layoutView;
		}
	}
}
