// Stand-in for the AiForms.SettingsView package (assembly SettingsView): what every settings cell shows.
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// Holds only the title, title colour, description, hint, icon and icon size and radius values
    /// of a settings cell, and taps it through SendTapped; the package's CellBase also has font
    /// size and colour settings for the title, description and hint, and a background colour.
    /// </summary>
    public class CellBase : Cell
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(CellBase));

        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(CellBase), Color.Default);

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(nameof(Description), typeof(string), typeof(CellBase));

        public static readonly BindableProperty HintTextProperty =
            BindableProperty.Create(nameof(HintText), typeof(string), typeof(CellBase));

        public static readonly BindableProperty IconSourceProperty =
            BindableProperty.Create(nameof(IconSource), typeof(ImageSource), typeof(CellBase));

        public static readonly BindableProperty IconSizeProperty =
            BindableProperty.Create(nameof(IconSize), typeof(Size), typeof(CellBase), default(Size));

        public static readonly BindableProperty IconRadiusProperty =
            BindableProperty.Create(nameof(IconRadius), typeof(double), typeof(CellBase), -1d);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Color TitleColor
        {
            get => (Color)GetValue(TitleColorProperty);
            set => SetValue(TitleColorProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        /// <summary>
        /// A note shown on the cell, e.g. why its value is not accepted.
        /// </summary>
        public string HintText
        {
            get => (string)GetValue(HintTextProperty);
            set => SetValue(HintTextProperty, value);
        }

        public ImageSource IconSource
        {
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        [TypeConverter(typeof(IconSizeConverter))]
        public Size IconSize
        {
            get => (Size)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public double IconRadius
        {
            get => (double)GetValue(IconRadiusProperty);
            set => SetValue(IconRadiusProperty, value);
        }

        /// <summary>
        /// The section the cell is in; null outside one.
        /// </summary>
        internal Section Section { get; set; }

        /// <summary>
        /// The user taps the cell: an enabled cell raises Tapped and does its own action.
        /// </summary>
        public void SendTapped()
        {
            if (IsEnabled)
            {
                OnTapped();
            }
        }
    }
}
