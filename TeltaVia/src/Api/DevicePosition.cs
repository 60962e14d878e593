namespace TeltaVia.Api
{
    /// <summary>
    /// Last known position of a device; Precision is the radius of uncertainty.
    /// </summary>
    public class DevicePosition
    {
        public string DeviceId { get; set; }

        public string GpsState { get; set; }

        public string CoordinateType { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Precision { get; set; }
    }
}
