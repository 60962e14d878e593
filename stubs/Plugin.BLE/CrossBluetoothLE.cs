// Stand-in for the Plugin.BLE package: the phone's Bluetooth LE, reached by the app's BLE provider.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        /// <summary>
        /// One radio per process; its adapter knows no device until a test pairs one.
        /// </summary>
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }
}
