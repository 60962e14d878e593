// Stand-in for the Plugin.BLE package: the state of the phone's Bluetooth radio.
namespace Plugin.BLE.Abstractions
{
    public enum BluetoothState
    {
        Unavailable,
        Off,
        On
    }
}
