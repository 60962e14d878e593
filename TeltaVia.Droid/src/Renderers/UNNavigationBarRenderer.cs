/*
 * Renders every NavigationPage with a transparent toolbar drawn under a translucent status bar.
 * OnViewAdded captures the toolbar and pads it by the status bar height, and OnElementChanged sets
 * visibility and container padding. OnLayout then measures the toolbar, sizes the page container
 * below it and moves the toolbar off screen for pages without a navigation bar. OnLayout relies on
 * OnViewAdded having stored the toolbar first.
 */
using System;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(TeltaVia.Droid.Renderers.UNNavigationBarRenderer))]

namespace TeltaVia.Droid.Renderers
{
	public class UNNavigationBarRenderer : NavigationPageRenderer
	{
		private Toolbar _toolbar;

		/// <summary>
		/// Stays -1 until the first layout, so the first pass never triggers a toolbar reset.
		/// </summary>
		private int _lastActionBarHeight = -1;

		public UNNavigationBarRenderer(Context context) : base(context)
		{
		}
		public override void OnViewAdded(Android.Views.View child)
		{
			base.OnViewAdded(child);
			if (child.GetType() == typeof(Toolbar))
			{
				_toolbar = (Toolbar)child;
				_toolbar.SetBackgroundColor(Color.Transparent.ToAndroid());
				_toolbar.SetPadding(0, GetStatusBarHeight(), 0, 0);
			}
		}

		/// <summary>
		/// Packs the mode into the size by plain addition, matching Android's measure spec format,
		/// where the mode occupies the high bits; the size must stay below those bits.
		/// </summary>
		public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
		{
			return size + (int)mode;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
		{
			base.OnElementChanged(e);

			var type = typeof(UNNavigationBarRenderer).BaseType;

			if (type != null)
            {
				// ToolbarVisible is set to true only when the base type declares a non-public
				// instance property of that name.
				if (type.GetProperty("ToolbarVisible", BindingFlags.NonPublic | BindingFlags.Instance) != null)
                {
					ToolbarVisible = true;
                }

				PropertyInfo containerPadding = type.GetProperty("ContainerPadding", BindingFlags.NonPublic | BindingFlags.Instance);
				if (containerPadding != null)
                {
					// Copies the base renderer's non-public padding value into the local property
					// that OnLayout uses.
					ContainerPadding = (int)containerPadding.GetValue(this);

				}


				if (Context is Android.App.Activity activity)
				{
					var window = activity.Window;
					window.AddFlags(WindowManagerFlags.TranslucentStatus);
					window.ClearFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
				}


			}
		}


		private int ActionBarHeight()
		{
			int attribute = Xamarin.Forms.Platform.Android.Resource.Attribute.actionBarSize;
			int result;
			using (TypedValue typedValue = new TypedValue())
			{
				result = 0;
				if (this.Context.Theme.ResolveAttribute(attribute, typedValue, true))
				{
					result = TypedValue.ComplexToDimensionPixelSize(typedValue.Data, this.Resources.DisplayMetrics);
				}
			}
			if (result <= 0)
			{
				// Falls back to 56 dp in portrait or 48 dp in landscape when the theme gives no
				// size; the status bar height is added so the toolbar also covers it.
				result = (Device.Info.CurrentOrientation.IsPortrait() ? ((int)this.Context.ToPixels(56.0)) : ((int)this.Context.ToPixels(48.0)));
			}
			return result + GetStatusBarHeight();
		}

		private IPageController PageController
		{
			get { return Element; }
		}

		private bool ToolbarVisible
		{
			get;
			set;
		}

		private int ContainerPadding
		{
			get;
			set;
		}

		private int GetStatusBarHeight()
		{
			int height = 0;

			int heightResource = Context.Resources.GetIdentifier("status_bar_height", "dimen", "android");

			if (heightResource > 0)
			{
				height = Context.Resources.GetDimensionPixelSize(heightResource);
			}

			return height;
		}

		void VisualElementRendererOnLayout(bool changed, int l, int t, int r, int b)
		{
			if (Element == null)
			{
				return;
			}

			foreach (Element element in ((Element)Element).LogicalChildren)
			{
				VisualElement visualElement = element as VisualElement;
				if (visualElement != null)
				{
					IVisualElementRenderer renderer = Platform.GetRenderer(visualElement);
					if (renderer != null)
					{
						renderer.UpdateLayout();
					}
				}
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			Toolbar view = _toolbar;
			view.BringToFront();
			VisualElementRendererOnLayout(changed, l, t, r, b);
			int actionBarHeight = ActionBarHeight();
			// A height change after the first layout, such as after rotation, rebuilds the toolbar
			// through the base class's ResetToolbar, and the possibly replaced toolbar is used
			// from here on.
			if (actionBarHeight != _lastActionBarHeight && _lastActionBarHeight > 0)
			{
				typeof(NavigationPageRenderer).GetMethod("ResetToolbar")?.Invoke(this, new object[] { });
				view = _toolbar;
			}
			_lastActionBarHeight = actionBarHeight;
			view.Measure(MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MakeMeasureSpec(actionBarHeight, MeasureSpecMode.Exactly));
			int toolbarHeight = ToolbarVisible ? actionBarHeight : 0;
			// Container height excludes the padding and a visible toolbar, e.g. 2000 - 0 - 210 =
			// 1790 px, then converted to device-independent units.
			int containerHeight = b - t - ContainerPadding - toolbarHeight;
			PageController.ContainerArea = new Rectangle(0.0, 0.0, Context.FromPixels(r - l), Context.FromPixels(containerHeight));
			Element.ForceLayout();
			bool laidOutChild = false;
			for (int i = 0; i < this.ChildCount; i++)
			{
				Android.Views.View childAt = this.GetChildAt(i);
				// Each child's hosted page renderer is read through a reflected Child property; a
				// child without a page ends the whole layout pass.
				Xamarin.Forms.Platform.Android.IVisualElementRenderer iVisualElementRenderer =  childAt.GetType().GetProperty("Child")?.GetValue(childAt) as Xamarin.Forms.Platform.Android.IVisualElementRenderer;
				Page page = ((iVisualElementRenderer != null) ? iVisualElementRenderer.Element : null) as Page;
				if (page == null)
				{
					return;
				}
				if (NavigationPage.GetHasNavigationBar(page))
				{
					view.Layout(0, 0, r - l, actionBarHeight);
					childAt.Layout(0, actionBarHeight + ContainerPadding, r, b);
				}
				else
				{
					// For pages without a navigation bar, the toolbar is laid out 1000 px above
					// the view, so it stays measured but off screen, and the page starts at the
					// top.
					view.Layout(0, -1000, r, actionBarHeight - 1000);
					childAt.Layout(0, ContainerPadding, r, b);
				}
				laidOutChild = true;
			}
			if (!laidOutChild)
			{
				if (ToolbarVisible)
				{
					view.Layout(0, 0, r - l, actionBarHeight);
					return;
				}
				view.Layout(0, -1000, r, actionBarHeight - 1000);
			}
		}
	}
}
