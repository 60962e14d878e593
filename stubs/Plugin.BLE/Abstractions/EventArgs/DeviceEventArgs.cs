// Stand-in for the Plugin.BLE package: an adapter event about one device.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }
}
