/*
 * Renders each item of a bound collection as a view built from a data template, stacks them inside
 * this scroll view, then spreads the leftover width as spacing between items. Setting ItemsSource
 * rebuilds a new StackLayout, which becomes the scroll content. ItemTemplate has no change
 * handler, so it must be set before ItemsSource for items to appear. After each rebuild, spacing
 * is computed on the main thread from the control's width and the width of the first child.
 */
namespace TeltaVia.Views.State
{
    using System;
    using System.Collections;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class HorizontalListView : ScrollView
    {
        /// <summary>
        /// Only changes to this property rebuild the items, and the callback reads the value
        /// already stored.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(HorizontalListView), default(IEnumerable), BindingMode.OneWay, null, OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(HorizontalListView), default(DataTemplate), BindingMode.OneWay);

        /// <summary>
        /// Holds the stack from the latest rebuild; SetSpacingAndPadding reads it, so a rebuild
        /// must have happened first.
        /// </summary>
        private StackLayout _layout;

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(ItemsSourceProperty);
            }

            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }

        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(ItemTemplateProperty);
            }

            set
            {
                this.SetValue(ItemTemplateProperty, value);
            }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as HorizontalListView;

            if (control == null)
            {
                return;
            }

            if (control.ItemTemplate == null || control.ItemsSource == null)
            {
                return;
            }

            // Each change clears the old content and builds a fresh stack, so earlier item views
            // are dropped rather than reused.
            control.Content = null;

            // Any orientation other than Vertical gives a horizontal stack.
            control._layout = new StackLayout
            {
                Orientation = control.Orientation == ScrollOrientation.Vertical ? StackOrientation.Vertical : StackOrientation.Horizontal,
            };

            foreach (object item in control.ItemsSource)
            {
                // Template content that is not a ViewCell yields no view, and that item is
                // skipped.
                var cell = control.ItemTemplate.CreateContent() as ViewCell;

                if (cell == null)
                {
                    continue;
                }

                cell.View.BindingContext = item;
                control._layout.Children.Add(cell.View);
            }

            control.Content = control._layout;

            Task.Delay(100);
            control.SetSpacingAndPadding();
        }

        public void SetSpacingAndPadding()
        {
            // Queued on the main thread so widths are measured after the new content is laid out.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Any exception in this block is caught and ignored, leaving Spacing unchanged.
                try
                {
                    this._layout.ForceLayout();

                    // Once Content is set, the layout's parent is this control; if the parent is
                    // missing, the width is taken as 0.
                    int totalWidth = (int)Math.Floor((this._layout.Parent as HorizontalListView)?.Width ?? 0);
                    if (this._layout.Children.Count == 0)
                    {
                        return;
                    }

                    int widthOfFirstItem = (int)Math.Floor(this._layout.Children[0].Width);

                    // Example: a width of 330 with a first item of 100 gives 3 pieces and a
                    // remainder of 30, so spacing is 30 / 2 = 15.
                    int piecesForSpacing = totalWidth / widthOfFirstItem;

                    if (piecesForSpacing == 1)
                    {
                        return;
                    }

                    int spacing = totalWidth % widthOfFirstItem / (piecesForSpacing - 1);

                    this._layout.Spacing = spacing;
                }
                catch (Exception)
                {
                }
            });
        }

        public void Render()
        {
        }
    }
}
