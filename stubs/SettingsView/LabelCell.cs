// Stand-in for the AiForms.SettingsView package (assembly SettingsView): a cell showing a value beside its title.
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class LabelCell : CellBase
    {
        public static readonly BindableProperty ValueTextProperty =
            BindableProperty.Create(nameof(ValueText), typeof(string), typeof(LabelCell));

        public static readonly BindableProperty ValueTextColorProperty =
            BindableProperty.Create(nameof(ValueTextColor), typeof(Color), typeof(LabelCell), Color.Default);

        public static readonly BindableProperty IgnoreUseDescriptionAsValueProperty =
            BindableProperty.Create(nameof(IgnoreUseDescriptionAsValue), typeof(bool), typeof(LabelCell), false);

        public string ValueText
        {
            get => (string)GetValue(ValueTextProperty);
            set => SetValue(ValueTextProperty, value);
        }

        public Color ValueTextColor
        {
            get => (Color)GetValue(ValueTextColorProperty);
            set => SetValue(ValueTextColorProperty, value);
        }

        /// <summary>
        /// Keeps Description under the title even where the SettingsView shows descriptions as
        /// values.
        /// </summary>
        public bool IgnoreUseDescriptionAsValue
        {
            get => (bool)GetValue(IgnoreUseDescriptionAsValueProperty);
            set => SetValue(IgnoreUseDescriptionAsValueProperty, value);
        }
    }
}
