namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// Telemetry read from the unit over Bluetooth; a null temperature means no sensor reading.
    /// </summary>
    public class DeviceAdditionalStates
    {
        public float Voltage { get; set; }
        public float? TemperatureEngine { get; set; }
        public float? TemperatureIn { get; set; }
        public int Gsm { get; set; }
        public float Balance { get; set; }
        public float Speed { get; set; }
    }
}
