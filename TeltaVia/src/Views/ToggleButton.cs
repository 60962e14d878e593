/*
 * Checked and the four colour properties share one change callback, so the button repaints
 * whenever the state or any colour changes. The click handler only flips Checked and leaves the
 * painting to that callback.
 */
using Xamarin.Forms;

namespace TeltaVia.Views
{
    /// <summary>
    /// Button that flips Checked on each click, before the Clicked handlers and the Command run,
    /// and paints itself with the On or Off colours. Checked binds two-way by default.
    /// </summary>
    public class ToggleButton : Button
    {
        /// <summary>
        /// The callback does not run for the initial false. The first repaint therefore comes from
        /// setting a colour: for example, setting OffBackgroundColor paints it at once, because
        /// Checked is still false.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
            nameof(Checked), typeof(bool), typeof(ToggleButton), false, BindingMode.TwoWay,
            propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty OnBackgroundColorProperty = BindableProperty.Create(
            nameof(OnBackgroundColor), typeof(Color), typeof(ToggleButton), Color.Default,
            propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty OffBackgroundColorProperty = BindableProperty.Create(
            nameof(OffBackgroundColor), typeof(Color), typeof(ToggleButton), Color.Default,
            propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty OnTextColorProperty = BindableProperty.Create(
            nameof(OnTextColor), typeof(Color), typeof(ToggleButton), Color.Default,
            propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty OffTextColorProperty = BindableProperty.Create(
            nameof(OffTextColor), typeof(Color), typeof(ToggleButton), Color.Default,
            propertyChanged: OnAppearanceChanged);

        public ToggleButton()
        {
            // Setting Checked through SetValue also pushes the new value back through a two-way
            // binding.
            Clicked += (sender, e) => Checked = !Checked;
        }

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public Color OnBackgroundColor
        {
            get => (Color)GetValue(OnBackgroundColorProperty);
            set => SetValue(OnBackgroundColorProperty, value);
        }

        public Color OffBackgroundColor
        {
            get => (Color)GetValue(OffBackgroundColorProperty);
            set => SetValue(OffBackgroundColorProperty, value);
        }

        public Color OnTextColor
        {
            get => (Color)GetValue(OnTextColorProperty);
            set => SetValue(OnTextColorProperty, value);
        }

        public Color OffTextColor
        {
            get => (Color)GetValue(OffTextColorProperty);
            set => SetValue(OffTextColorProperty, value);
        }

        private static void OnAppearanceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ToggleButton)bindable).UpdateAppearance();
        }

        /// <summary>
        /// A colour left at Default keeps whatever the button already shows.
        /// </summary>
        private void UpdateAppearance()
        {
            // The colour pair is chosen from the current Checked value, whichever property
            // triggered the repaint.
            var backgroundColor = Checked ? OnBackgroundColor : OffBackgroundColor;
            var textColor = Checked ? OnTextColor : OffTextColor;

            // A Default colour skips the assignment, so it does not restore anything. For example,
            // with OnBackgroundColor blue and OffBackgroundColor Default, checking paints blue and
            // unchecking leaves the button blue.
            if (!backgroundColor.IsDefault)
            {
                BackgroundColor = backgroundColor;
            }

            if (!textColor.IsDefault)
            {
                TextColor = textColor;
            }
        }
    }
}
