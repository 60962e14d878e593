/*
 * Builds, in code, a settings row for a boolean parameter: a name label and a description label
 * stacked vertically beside a switch, placed in a full-size CustomCell. Every value comes from
 * bindings on the cell's binding context, and colours, font sizes and the converter come from
 * resources found by FindResource.
 */
using AiForms.Renderers;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Settings
{
    public partial class SettingPage : BaseContentPage<SettingPageViewModel>
    {
        /// <summary>
        /// Builds a new cell on each call, so the bound item must expose Name, Description,
        /// BoolValue and IsEnabled.
        /// </summary>
        private CustomCell CreateBoolParameterCell()
        {
            var nameLabel = new Label
            {
                TextColor = (Color)FindResource("SettingsCellPrimaryTextColor"),
                FontSize = (double)FindResource("SettingsBaseFontSize+"),
                Margin = new Thickness(14, 0, 0, 0)
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var descriptionLabel = new Label
            {
                TextColor = (Color)FindResource("SettingsCellSecondaryTextColor"),
                FontSize = (double)FindResource("SettingsBaseFontSize-"),
                Margin = new Thickness(14, 0, 0, 6)
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            // Whether the description shows follows the converter's result for the Description
            // text.
            descriptionLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Description", converter: (IValueConverter)FindResource("StringToBooleanConverter")));

            // FillAndExpand lets the text column take the spare width, which pushes the switch to
            // the right edge.
            var textLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 8, 10, 8),
                Spacing = 0,
                Children = { nameLabel, descriptionLabel }
            };

            var valueSwitch = new Switch
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 6, 0)
            };
            // Switch.IsToggled binds two-way by default, so toggling writes back to BoolValue.
            valueSwitch.SetBinding(Switch.IsToggledProperty, "BoolValue");
            valueSwitch.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");

            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = (Color)FindResource("SettingsCellBackgroundColor"),
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children = { textLayout, valueSwitch }
            };

            return new CustomCell
            {
                UseFullSize = true,
                Content = rowLayout
            };
        }

        /// <summary>
        /// Looks in the page's resources first and then in the application's; a key in neither
        /// makes the application indexer throw.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
