using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeltaVia.Converters
{
    /// <summary>
    /// Negates a bool in both directions; anything that is not a bool reads as false, so it
    /// converts to true.
    /// </summary>
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool boolValue && boolValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool boolValue && boolValue);
        }
    }
}
