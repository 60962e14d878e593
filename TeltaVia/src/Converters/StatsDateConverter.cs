using System;
using System.Globalization;
using TeltaVia.ViewModels.Stats;
using Xamarin.Forms;

namespace TeltaVia.Converters
{
    /// <summary>
    /// Caption of a stats row: its period "dd.MM.yyyy - dd.MM.yyyy", or one date for a single day.
    /// </summary>
    public class StatsDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is StatsItemViewModel statsItem))
            {
                return string.Empty;
            }

            if (statsItem.From != statsItem.To)
            {
                return $"{statsItem.From:dd.MM.yyyy} - {statsItem.To:dd.MM.yyyy}";
            }

            return statsItem.From.ToString("dd.MM.yyyy");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
