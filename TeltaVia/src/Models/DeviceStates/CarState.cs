namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// Car picture layers: trunk (Bug), hood (Cap) and four doors, each an image name; IsSmoke
    /// shows the exhaust while the engine runs.
    /// </summary>
    public class CarState : AbstractVehicle
    {
        public string Bug { get; set; }
        public string Cap { get; set; }
        public string Door1 { get; set; }
        public string Door2 { get; set; }
        public string Door3 { get; set; }
        public string Door4 { get; set; }
        public bool IsSmoke { get; set; }
    }
}
