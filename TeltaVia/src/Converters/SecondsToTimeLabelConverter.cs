using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeltaVia.Converters
{
    /// <summary>
    /// Seconds as hours and minutes, like the stats charts: 5400 gives "1 ч 30 мин", 3600 gives
    /// "1 ч".
    /// </summary>
    public class SecondsToTimeLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var seconds = value is int intValue ? intValue : 0;
            var timeSpan = TimeSpan.FromSeconds(seconds);
            return $"{(int)timeSpan.TotalHours} ч" + (timeSpan.Minutes > 0 ? $" {timeSpan.Minutes} мин" : string.Empty);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
