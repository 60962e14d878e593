// Stand-in for the AiForms.SettingsView package (assembly SettingsView): a cell for picking a date.
using System;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class DatePickerCell : LabelCell
    {
        /// <summary>
        /// Two-way by default: picking a date writes the bound value back.
        /// </summary>
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePickerCell), default(DateTime), BindingMode.TwoWay);

        public static readonly BindableProperty MinimumDateProperty =
            BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(DatePickerCell), DateTime.MinValue);

        public static readonly BindableProperty FormatProperty =
            BindableProperty.Create(nameof(Format), typeof(string), typeof(DatePickerCell), "d");

        public static readonly BindableProperty TodayTextProperty =
            BindableProperty.Create(nameof(TodayText), typeof(string), typeof(DatePickerCell));

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        /// <summary>
        /// The earliest date the picker offers.
        /// </summary>
        public DateTime MinimumDate
        {
            get => (DateTime)GetValue(MinimumDateProperty);
            set => SetValue(MinimumDateProperty, value);
        }

        public string Format
        {
            get => (string)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        /// <summary>
        /// The caption of the picker's button that picks today.
        /// </summary>
        public string TodayText
        {
            get => (string)GetValue(TodayTextProperty);
            set => SetValue(TodayTextProperty, value);
        }
    }
}
