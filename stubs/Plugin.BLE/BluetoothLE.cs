// Stand-in for the Plugin.BLE package: the phone's Bluetooth radio, on unless a test turns it off.
using System;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public class BluetoothLE : IBluetoothLE
    {
        private BluetoothState _state = BluetoothState.On;

        public IAdapter Adapter { get; } = new BleAdapter();

        public bool IsAvailable => _state != BluetoothState.Unavailable;

        public bool IsOn => _state == BluetoothState.On;

        /// <summary>
        /// Setting a new state raises StateChanged, as switching the radio does.
        /// </summary>
        public BluetoothState State
        {
            get => _state;
            set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs(value));
            }
        }

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }
}
