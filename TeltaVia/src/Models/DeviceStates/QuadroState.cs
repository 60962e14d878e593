/*
 * Device state type that adds no members of its own to AbstractVehicle.
 */
namespace TeltaVia.Models.DeviceStates
{
    public class QuadroState : AbstractVehicle
    {
    }
}
