/*
 * Forwards native long-clicks on a UNListView row to the element's OnItemLongPressed, passing the
 * bound item rather than the native wrapper.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using TeltaVia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TeltaVia.Views.UNListView), typeof(TeltaVia.Droid.Renderers.UNListViewRenderer))]

namespace TeltaVia.Droid.Renderers
{
	public class UNListViewRenderer : ListViewRenderer
	{
		public UNListViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement != null)
			{
				return;
			}

			var list = (UNListView)Element;

			Control.ItemLongClick += (s, args) =>
			{
				var item = Control.GetItemAtPosition(args.Position);
				// The native adapter item is unwrapped through a reflected Instance property; if
				// its type has none, null is passed on.
				var realItem = item.GetType().GetProperty("Instance")?.GetValue(item);

				list.OnItemLongPressed(realItem);
			};
		}
	}
}
