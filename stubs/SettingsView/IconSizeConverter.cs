// Stand-in for the AiForms.SettingsView package (assembly SettingsView): reads an icon size written in XAML.
using System.Globalization;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// "w, h" gives that size; a single number gives a square, e.g. "44" is 44 x 44.
    /// </summary>
    public class IconSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = value.Split(',');
            var width = double.Parse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture);
            var height = parts.Length > 1 ? double.Parse(parts[1], NumberStyles.Number, CultureInfo.InvariantCulture) : width;

            return new Size(width, height);
        }
    }
}
