namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// Motorbike picture: only the body.
    /// </summary>
    public class MotoState : AbstractVehicle
    {
    }
}
