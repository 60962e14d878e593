// Stand-in for the Plugin.BLE package: the adapter that connects devices.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceConnected;

        event EventHandler<DeviceEventArgs> DeviceDisconnected;

        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null);

        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);

        Task DisconnectDeviceAsync(IDevice device);
    }
}
