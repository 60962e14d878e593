namespace TeltaVia.Models.Geo
{
    /// <summary>
    /// The device's last position; Precision is the radius of uncertainty, 0 when unknown.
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
