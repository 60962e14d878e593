/*
 * Builds in code a list cell for one device item: an icon with a selection badge, a caption plus
 * the item's name, and a delete button, over a thin separator line. IsSelected and Name bind to
 * the cell's own BindingContext, the item. Enablement and the delete command instead come from the
 * page's view model, through bindings whose source is the page. Named styles, sizes, colors and
 * the selection color converter are read from the page's Resources at build time, so each key must
 * be present there when this runs.
 */
using TeltaVia.Views.Common;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TeltaVia.MarkupExtensions;
using TeltaVia.ViewModels;

namespace TeltaVia.Views
{
    public partial class ObservableObjectsPage : BaseContentPage<ObservableObjectsPageViewModel>
    {
        /// <summary>
        /// Each call creates a fresh ViewCell tree, so no view instances are shared between rows.
        /// </summary>
        private object LoadDataTemplate()
        {
            var selectedImage = new Image
            {
                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("SelectedIcon"),

                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,

                WidthRequest = 16,
                HeightRequest = 16,
            };
            // Small badge aligned to the bottom-right of the icon area, visible only while the
            // bound item's IsSelected is true.
            selectedImage.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            var nameLabel = new Label
            {
                Style = (Style)Resources["ObjectOrDeviceLabelStyle"],
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var textLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,

                Children =
                {
                    new Label
                    {
                        // Fixed caption shown before the name with zero spacing, unlike the delete
                        // text, which is resolved through ResourcesExtension.
                        Text = "Устройство",
                        Style = (Style)Resources["ObjectOrDeviceSecondaryLabelStyle"]
                    },

                    nameLabel
                }
            };
            // Column 1 is the star column, so the text takes whatever width the icon and the
            // button leave.
            Grid.SetColumn(textLayout, 1);

            var deleteButton = new Button
            {
                Text = (string)((IMarkupExtension)new ResourcesExtension { Text = "DeleteText" }).ProvideValue(null),
                ImageSource = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("DeleteIcon"),

                Style = (Style)Resources["ObjectOrDeviceButtonStyle"],

                HorizontalOptions = LayoutOptions.End,
            };
            // Inside the cell, BindingContext is the item, so source: this is what lets these
            // paths reach the page's view model. The button is disabled while
            // HasInternetConnection is false.
            deleteButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.HasInternetConnection", source: this));
            deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteObjectCommand", source: this));
            // "." binds to the item itself, so DeleteObjectCommand receives the whole row object
            // as its parameter.
            deleteButton.SetBinding(Button.CommandParameterProperty, ".");
            Grid.SetColumn(deleteButton, 2);

            var contentGrid = new Grid
            {
                ColumnSpacing = 0,

                Padding = (Thickness)Resources["DeviceMargin"],

                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                    new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                },

                Children =
                {
                    new Grid
                    {
                        // This inner grid has no column set, so it lands in column 0. The icon and
                        // the badge share its single cell, with the badge drawn over the icon
                        // because it is added later.
                        WidthRequest = (double)Resources["ObjectOrDeviceIconSize"],
                        HeightRequest = (double)Resources["ObjectOrDeviceIconSize"],

                        Children =
                        {
                            new Image
                            {
                                Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("device_key_icon"),
                                WidthRequest = (double)Resources["ObjectOrDeviceIconSize"],
                                HeightRequest = (double)Resources["ObjectOrDeviceIconSize"],
                            },
                            selectedImage,
                        },
                    },

                    textLayout,

                    deleteButton,
                },
            };
            // The row background follows IsSelected through the converter resource, so selected
            // rows get a different color.
            contentGrid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IsSelected", converter: (IValueConverter)Resources["DeviceSelectedColorConverter"]));

            // The 0.5-high BoxView stacked under the content grid acts as a separator below each
            // row.
            return new ViewCell
            {
                View = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children =
                    {
                        contentGrid,

                        new BoxView
                        {
                            BackgroundColor = (Color)Resources["ObjectOrDeviceSeparatorColor"],

                            HeightRequest = 0.5,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        }
                    },
                }
            };
        }
	}
}
