using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeltaVia.Converters
{
    /// <summary>
    /// Indents a stats row by its nesting level, so child periods sit under their parent.
    /// </summary>
    public class LevelPaddingConverter : IValueConverter
    {
        public double Step { get; set; } = 16;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var level = value is int intValue ? intValue : 0;
            return new Thickness(level * Step, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
