// Stand-in for the Plugin.BLE package: the phone's BLE adapter with the devices a test has paired.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    /// <summary>
    /// Connecting or disconnecting a device changes its state and raises the adapter's event at
    /// once; a device counts as connected as soon as it is asked to.
    /// </summary>
    public class BleAdapter : IAdapter
    {
        /// <summary>
        /// The devices paired with the phone; a test adds its stand-in devices here.
        /// </summary>
        public IList<BleDevice> PairedDevices { get; } = new List<BleDevice>();

        public event EventHandler<DeviceEventArgs> DeviceConnected;

        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        /// <summary>
        /// Lists every paired device, as Android does whatever services are asked for.
        /// </summary>
        public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null)
        {
            return PairedDevices.Cast<IDevice>().ToList();
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromCanceled(cancellationToken);
            }

            ((BleDevice)device).State = DeviceState.Connected;
            DeviceConnected?.Invoke(this, new DeviceEventArgs(device));

            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            ((BleDevice)device).State = DeviceState.Disconnected;
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs(device));

            return Task.CompletedTask;
        }

        /// <summary>
        /// The link to a connected device drops without being asked to, e.g. it went out of range.
        /// </summary>
        public void LoseConnection(BleDevice device)
        {
            device.State = DeviceState.Disconnected;
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs(device));
        }
    }
}
