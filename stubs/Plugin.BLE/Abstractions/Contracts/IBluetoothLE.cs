// Stand-in for the Plugin.BLE package: the phone's Bluetooth LE.
using System;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }

        bool IsAvailable { get; }

        bool IsOn { get; }

        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }
}
