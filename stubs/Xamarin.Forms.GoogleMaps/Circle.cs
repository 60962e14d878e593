// Stand-in for the Xamarin.Forms.GoogleMaps package: a circle of a given radius on the map.
namespace Xamarin.Forms.GoogleMaps
{
    public class Circle
    {
        public Position Center { get; set; }

        public Distance Radius { get; set; }

        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }

        public Color FillColor { get; set; }
    }
}
