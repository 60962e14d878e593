// Stand-in for the Plugin.BLE package: the radio's new state.
namespace Plugin.BLE.Abstractions.EventArgs
{
    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState newState)
        {
            NewState = newState;
        }

        public BluetoothState NewState { get; }
    }
}
