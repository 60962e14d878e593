namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// Picture of a vehicle: Body names the body image for the current guard colour.
    /// </summary>
    public abstract class AbstractVehicle
    {
        public string Body { get; set; }
    }
}
