/*
 * Builds the row template for a list of parameter states: each row stacks a bound icon over a
 * bound value label, and tapping a row sends that row's item to the page view model's
 * parameter-state command.
 */
using TeltaVia.Models.DeviceStates;
using TeltaVia.ViewModels.State;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.State
{
    public partial class StateView : Common.BaseContentPage<StatePageViewModel>
    {
        private DataTemplate CreateParameterStateTemplate()
        {
            // The factory runs for each cell the list creates, so every row gets its own layout,
            // gesture and bindings.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };

                var tapGesture = new TapGestureRecognizer();
                // The row's binding context is the ParameterState item, so the command is bound
                // through the page itself to reach the page view model.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.GoToParameterStateCommand", source: this));
                // The "." path passes the whole row item as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                layout.GestureRecognizers.Add(tapGesture);

                var icon = new Image
                {
                    Margin = new Thickness(15, 0),
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Aspect = Aspect.AspectFit
                };
                icon.SetBinding(Image.SourceProperty, nameof(ParameterState.Icon));
                layout.Children.Add(icon);

                var valueLabel = new Label();
                valueLabel.SetBinding(Label.TextProperty, nameof(ParameterState.Value));
                // These values are assigned once when the cell is built, and each cast throws if
                // the resource holds a different type.
                valueLabel.FontFamily = (string)FindResource("FontRegular");
                valueLabel.FontSize = (double)FindResource("FontSizeLittle");
                valueLabel.TextColor = (Color)FindResource("StateParameterColor");
                valueLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                layout.Children.Add(valueLabel);

                cell.View = layout;
                return cell;
            });
        }

        /// <summary>
        /// Page resources win over application resources; a missing key in both throws from the
        /// application dictionary lookup. Application fonts and sizes are OnPlatform values and are
        /// read for the current platform.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // Resources that are not OnPlatform values, such as a Color, are returned unchanged.
            return Application.Current.Resources[key] switch { OnPlatform<string> font => (string)font, OnPlatform<double> size => (double)size, var resource => resource };
        }
    }
}
