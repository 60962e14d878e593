// Stand-in for the Xamarin.Forms.GoogleMaps package: a filled shape on the map.
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public class Polygon
    {
        public IList<Position> Positions { get; } = new List<Position>();

        public Color FillColor { get; set; }

        public float StrokeWidth { get; set; }
    }
}
