/*
 * Draws the app's HorizontalListView as an Android scroll view, calls its Render once when first
 * attached, and hides the scroll bars of the first native child each time any element property
 * changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using TeltaVia.Views.State;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TeltaVia.Views.State.HorizontalListView), typeof(TeltaVia.Droid.Renderers.HorizontalListViewRenderer))]

namespace TeltaVia.Droid.Renderers
{
	public class HorizontalListViewRenderer : ScrollViewRenderer
	{
		public HorizontalListViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(VisualElementChangedEventArgs e)
		{
			base.OnElementChanged(e);

			// Only a first attach to a live element goes further; re-attachments return here.
			if (e.OldElement != null || Element == null)
			{
				return;
			}

			if (e.OldElement != null)
			{
				e.OldElement.PropertyChanged -= OnElementPropertyChanged;
			}
			e.NewElement.PropertyChanged += OnElementPropertyChanged;

			if (!(e.NewElement is HorizontalListView nativeListView))
			{
				return;
			};

			nativeListView?.Render();
		}

		private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Errors from the native child are swallowed, so a property change never throws from
			// here.
			try
			{
				var child = GetChildAt(0);
				if (ChildCount <= 0 || child == null)
				{
					return;
				}

				child.HorizontalScrollBarEnabled = false;
				child.VerticalScrollBarEnabled = false;
			}
			catch
			{
				// ignored
			}
		}
	}
}
