// Stand-in for the AiForms.SettingsView package (assembly SettingsView): one choice of a section's radio group.
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// Value is attached to each radio cell; SelectedValue to the section holding them. Tapping a
    /// radio cell makes its Value the section's SelectedValue.
    /// </summary>
    public class RadioCell : CellBase
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.CreateAttached("Value", typeof(object), typeof(RadioCell), null);

        /// <summary>
        /// Two-way by default: a tap writes the bound value back.
        /// </summary>
        public static readonly BindableProperty SelectedValueProperty =
            BindableProperty.CreateAttached("SelectedValue", typeof(object), typeof(RadioCell), null, BindingMode.TwoWay);

        public static object GetValue(BindableObject view)
        {
            return view.GetValue(ValueProperty);
        }

        public static void SetValue(BindableObject view, object value)
        {
            view.SetValue(ValueProperty, value);
        }

        public static object GetSelectedValue(BindableObject view)
        {
            return view.GetValue(SelectedValueProperty);
        }

        public static void SetSelectedValue(BindableObject view, object value)
        {
            view.SetValue(SelectedValueProperty, value);
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            if (Section != null)
            {
                SetSelectedValue(Section, GetValue(this));
            }
        }
    }
}
