using System;
using System.Globalization;
using Xamarin.Forms;

namespace TeltaVia.Converters
{
    /// <summary>
    /// Background of a device row in the objects list: highlighted while the device is the selected
    /// one, transparent otherwise.
    /// </summary>
    public class DeviceSelectedColorConverter : IValueConverter
    {
        public Color SelectedColor { get; set; } = Color.FromHex("#6672B412");

        public Color UnselectedColor { get; set; } = Color.Transparent;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isSelected && isSelected ? SelectedColor : UnselectedColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
