// Stand-in for the Xamarin.Forms.GoogleMaps package: a latitude/longitude rectangle.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.GoogleMaps
{
    public class Bounds
    {
        public Bounds(Position southWest, Position northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }

        public Position SouthWest { get; }

        public Position NorthEast { get; }

        public Position Center => new Position((SouthWest.Latitude + NorthEast.Latitude) / 2d,
            (SouthWest.Longitude + NorthEast.Longitude) / 2d);

        /// <summary>
        /// The smallest bounds holding every position; throws for none.
        /// </summary>
        public static Bounds FromPositions(IEnumerable<Position> positions)
        {
            var list = positions.ToList();

            return new Bounds(new Position(list.Min(p => p.Latitude), list.Min(p => p.Longitude)),
                new Position(list.Max(p => p.Latitude), list.Max(p => p.Longitude)));
        }
    }
}
