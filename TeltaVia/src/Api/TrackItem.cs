namespace TeltaVia.Api
{
    /// <summary>
    /// One point of a trip.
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
