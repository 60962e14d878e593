/*
 * Builds, in code, the list-cell template for one beacon entry: an icon with a selection badge, a
 * fixed caption over the bound name, a delete button and a thin separator. Each cell binds to an
 * ObjectOrDeviceViewModel item. The delete button instead reads the page's own binding context for
 * connectivity and the delete command. Sizes, colors and styles come from FindStaticResource,
 * which tries the page's resources before the application's.
 */
using TeltaVia.MarkupExtensions;
using TeltaVia.ViewModels;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
    public partial class ObservableObjectsPage : BaseContentPage<ObservableObjectsPageViewModel>
    {
        /// <summary>
        /// The lambda runs once for each cell the list creates, so every cell gets its own view
        /// tree, and the list sets that cell's binding context to its item.
        /// </summary>
        DataTemplate CreateObjectOrDeviceTemplate()
        {
            return new DataTemplate(() =>
            {
                var root = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };

                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    Padding = FindStaticResource<Thickness>("DeviceMargin"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // The background follows IsSelected through the converter from resources, so the
                // whole row changes color when the item is selected.
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(nameof(ObjectOrDeviceViewModel.IsSelected),
                        converter: FindStaticResource<IValueConverter>("DeviceSelectedColorConverter")));

                // The icon and the badge are both placed in one grid cell so that they overlap,
                // and End/End alignment puts the 16-unit badge on the icon's bottom-right corner.
                var iconGrid = new Grid
                {
                    WidthRequest = FindStaticResource<double>("ObjectOrDeviceIconSize"),
                    HeightRequest = FindStaticResource<double>("ObjectOrDeviceIconSize")
                };

                var icon = new Image
                {
                    Source = "beacon_icon",
                    WidthRequest = FindStaticResource<double>("ObjectOrDeviceIconSize"),
                    HeightRequest = FindStaticResource<double>("ObjectOrDeviceIconSize")
                };
                iconGrid.Children.Add(icon);

                var selectedIcon = new Image
                {
                    Source = "SelectedIcon",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    WidthRequest = 16,
                    HeightRequest = 16
                };
                // The badge is visible only while the item's IsSelected is true.
                selectedIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(ObjectOrDeviceViewModel.IsSelected));
                iconGrid.Children.Add(selectedIcon);

                grid.Children.Add(iconGrid);

                var labels = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                // Column 1 is the star column, so the caption and name fill the width left between
                // the auto-sized icon and button.
                Grid.SetColumn(labels, 1);

                labels.Children.Add(new Label
                {
                    Text = "Маяк",
                    Style = FindStaticResource<Style>("ObjectOrDeviceSecondaryLabelStyle")
                });

                var nameLabel = new Label
                {
                    Style = FindStaticResource<Style>("ObjectOrDeviceLabelStyle")
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(ObjectOrDeviceViewModel.Name));
                labels.Children.Add(nameLabel);

                grid.Children.Add(labels);

                var deleteButton = new Button
                {
                    Text = (string)((IMarkupExtension)new ResourcesExtension { Text = "DeleteText" }).ProvideValue(null),
                    ImageSource = "DeleteIcon"
                };
                Grid.SetColumn(deleteButton, 2);
                // With source set to this, the path starts at the page rather than the row item.
                // The button is therefore enabled by the page view model's HasInternetConnection
                // and runs that view model's DeleteObjectCommand.
                deleteButton.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("BindingContext.HasInternetConnection", source: this));
                deleteButton.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.DeleteObjectCommand", source: this));
                // "." passes the row's own item as the command parameter, which tells the command
                // which object to delete.
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                deleteButton.Style = FindStaticResource<Style>("ObjectOrDeviceButtonStyle");
                deleteButton.HorizontalOptions = LayoutOptions.End;

                grid.Children.Add(deleteButton);

                root.Children.Add(grid);

                // A BoxView half a unit high below the grid draws the row separator.
                root.Children.Add(new BoxView
                {
                    HeightRequest = 0.5,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = FindStaticResource<Color>("ObjectOrDeviceSeparatorColor")
                });

                return new ViewCell { View = root };
            });
        }

        /// <summary>
        /// Returns the page-level value when the key exists there, otherwise the application-level
        /// one. The cast throws when the stored value is not a T.
        /// </summary>
        T FindStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
