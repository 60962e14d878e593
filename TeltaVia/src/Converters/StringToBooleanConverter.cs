using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeltaVia.Converters
{
    /// <summary>
    /// True for a string with visible text, so a label bound to an empty or blank string can hide.
    /// </summary>
    public class StringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
