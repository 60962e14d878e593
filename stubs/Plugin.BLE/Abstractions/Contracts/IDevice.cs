// Stand-in for the Plugin.BLE package: a BLE device.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IDevice
    {
        string Name { get; }

        DeviceState State { get; }

        Task<IReadOnlyList<IService>> GetServicesAsync();

        Task<IService> GetServiceAsync(Guid id);
    }
}
