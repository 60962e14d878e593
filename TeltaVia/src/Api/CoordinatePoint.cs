namespace TeltaVia.Api
{
    /// <summary>
    /// One corner of a geozone.
    /// </summary>
    public class CoordinatePoint
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
