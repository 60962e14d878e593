// Stand-in for the Xamarin.Forms.GoogleMaps package: a point on the globe in degrees.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// Latitude is clamped to [-90, 90] and longitude to [-180, 180].
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90d), 90d);
            Longitude = Math.Min(Math.Max(longitude, -180d), 180d);
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public static Position operator -(Position left, Position right)
        {
            return new Position(left.Latitude - right.Latitude, left.Longitude - right.Longitude);
        }
    }
}
