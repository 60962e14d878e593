// Stand-in for the Xamarin.Forms.GoogleMaps package: a marker on the map.
namespace Xamarin.Forms.GoogleMaps
{
    public class Pin
    {
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public bool IsDraggable { get; set; }

        /// <summary>
        /// The icon point placed at Position, as fractions of the icon's width and height.
        /// </summary>
        public Point Anchor { get; set; }

        public object Tag { get; set; }
    }
}
