// Stand-in for the AiForms.SettingsView package (assembly SettingsView): a cell with an on/off switch.
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class SwitchCell : CellBase
    {
        /// <summary>
        /// Two-way by default: switching it writes the bound value back.
        /// </summary>
        public static readonly BindableProperty OnProperty =
            BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay);

        public bool On
        {
            get => (bool)GetValue(OnProperty);
            set => SetValue(OnProperty, value);
        }
    }
}
