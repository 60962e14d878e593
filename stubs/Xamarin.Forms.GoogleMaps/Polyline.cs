// Stand-in for the Xamarin.Forms.GoogleMaps package: a line through positions on the map.
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public class Polyline
    {
        public IList<Position> Positions { get; } = new List<Position>();

        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }
    }
}
