// Stand-in for the AiForms.SettingsView package (assembly SettingsView): a cell with a text field.
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// Only ValueText, Keyboard and TextAlignment are kept here, as bindable properties with
    /// nothing drawing them.
    /// </summary>
    public class EntryCell : CellBase
    {
        /// <summary>
        /// Two-way by default: typing writes the bound value back.
        /// </summary>
        public static readonly BindableProperty ValueTextProperty =
            BindableProperty.Create(nameof(ValueText), typeof(string), typeof(EntryCell), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryCell), Keyboard.Default);

        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(EntryCell), TextAlignment.Start);

        public string ValueText
        {
            get => (string)GetValue(ValueTextProperty);
            set => SetValue(ValueTextProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }
    }
}
