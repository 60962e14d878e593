// Stand-in for the AiForms.SettingsView package (assembly SettingsView): a cell for picking a time of day.
using System;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class TimePickerCell : LabelCell
    {
        /// <summary>
        /// Two-way by default: picking a time writes the bound value back.
        /// </summary>
        public static readonly BindableProperty TimeProperty =
            BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(TimePickerCell), default(TimeSpan), BindingMode.TwoWay);

        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }
    }
}
