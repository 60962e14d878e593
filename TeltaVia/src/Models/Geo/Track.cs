namespace TeltaVia.Models.Geo
{
    /// <summary>
    /// One trip: its points, start and finish (Unix seconds and coordinates), distance in km and
    /// speed. The addresses and local times are filled in by the geo provider.
    /// </summary>
    public class Track
    {
        public TrackItem[] Items { get; set; }
        public long StartTimestamp { get; set; }
        public long FinishTimestamp { get; set; }
        public double StartLatitude { get; set; }
        public double StartLongitude { get; set; }
        public double FinishLatitude { get; set; }
        public double FinishLongitude { get; set; }
        public double Distance { get; set; }
        public double Speed { get; set; }
        public string StartAddress { get; set; }
        public string FinishAddress { get; set; }
        public string StartTime { get; set; }
        public string FinishTime { get; set; }
        public string TrackAddresses => $"{StartAddress} - {FinishAddress}";
    }
}
