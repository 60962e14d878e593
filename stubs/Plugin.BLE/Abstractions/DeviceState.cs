// Stand-in for the Plugin.BLE package: the link state of a device.
namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connected
    }
}
