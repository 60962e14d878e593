using System.Collections.Generic;

namespace TeltaVia.Api
{
    /// <summary>
    /// One trip; timestamps in Unix seconds, distance in km, speed in km/h.
    /// </summary>
    public class Track
    {
        public List<TrackItem> Items { get; set; }

        public long StartTimestamp { get; set; }

        public long FinishTimestamp { get; set; }

        public double StartLatitude { get; set; }

        public double StartLongitude { get; set; }

        public double FinishLatitude { get; set; }

        public double FinishLongitude { get; set; }

        public double Distance { get; set; }

        public double Speed { get; set; }
    }
}
