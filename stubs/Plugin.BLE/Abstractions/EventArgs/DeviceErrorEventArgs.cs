// Stand-in for the Plugin.BLE package: a device whose link failed.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public DeviceErrorEventArgs(IDevice device) : base(device)
        {
        }
    }
}
