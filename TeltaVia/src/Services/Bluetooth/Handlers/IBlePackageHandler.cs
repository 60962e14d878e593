using TeltaVia.Models.DeviceStates;

namespace TeltaVia.Services.Bluetooth.Handlers
{
    /// <summary>
    /// Contract for a handler of one kind of state packet from the unit.
    /// </summary>
    public interface IBlePackageHandler
    {
        void Handle(byte[] data, DeviceState state);
        bool IsApropriate(byte[] data);
    }
}
