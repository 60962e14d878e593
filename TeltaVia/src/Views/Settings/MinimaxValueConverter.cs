/*
 * Turns a slider's numeric label into the Min or Max text when the value equals the bound
 * setting's MinValue or MaxValue, and records on that setting whether it did so.
 */
using System;
using System.Globalization;
using TeltaVia.Models.Settings;
using Xamarin.Forms;

namespace TeltaVia.Views.Settings
{
    public class MinimaxValueConverter : IValueConverter
    {
        private const string Min = "мин";
        private const string Max = "макс";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter parameter must be a Slider whose BindingContext is a
            // SettingsParameter; otherwise settingsParameter is null.
            var settingsParameter = GetSettingsParameter(parameter);
            if (settingsParameter.DataError)
            {
                return value;
            }

            if (settingsParameter.Type != SettingsParameterType.Range || !settingsParameter.ShowMinimaxToUser)
            {
                return value;
            }

            if (value == null || !double.TryParse(value.ToString(), out var doubleValue))
            {
                return value;
            }

            // Exact equality: with MinValue 0, a value of 0 yields Min and sets IsMinimax, while
            // 0.5 falls through and clears it.
            if (doubleValue == settingsParameter.MinValue)
            {
                settingsParameter.IsMinimax = true;
                return Min;
            }

            if (doubleValue == settingsParameter.MaxValue)
            {
                settingsParameter.IsMinimax = true;
                return Max;
            }

            settingsParameter.IsMinimax = false;

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one-way; the label text is never converted back.
            throw new NotSupportedException();
        }

        private SettingsParameter GetSettingsParameter(object parameter)
        {
            var slider = parameter as Slider;
            var settingsParameter = slider?.BindingContext as SettingsParameter;

            return settingsParameter;
        }
    }
}
