namespace TeltaVia.Models.Geo
{
    /// <summary>
    /// A point on the map in degrees; mutable, so a geozone's corners can be moved in place.
    /// </summary>
    public class Coordinate
    {
        public Coordinate()
        {
        }

        public Coordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
