namespace TeltaVia.Models.Geo
{
    /// <summary>
    /// One point of a trip: Unix time in seconds, speed in km/h and coordinates.
    /// </summary>
    public class TrackItem
    {
        public long Timestamp { get; set; }
        public double Speed { get; set; }
        public string CoordinateType { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
