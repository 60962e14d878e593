// Stands in for Xamarin.Essentials.Location: a point on the globe.
using System.Globalization;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Holds only latitude and longitude; Xamarin.Essentials also carries timestamp, altitude,
    /// accuracy, speed and course.
    /// </summary>
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longitude);
    }
}
