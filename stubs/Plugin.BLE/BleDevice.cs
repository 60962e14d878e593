// Stand-in for the Plugin.BLE package: a BLE device with the services a test gives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public class BleDevice : IDevice
    {
        public BleDevice(string name, params BleService[] services)
        {
            Name = name;
            Services = services;
        }

        public string Name { get; }

        public DeviceState State { get; internal set; } = DeviceState.Disconnected;

        public IReadOnlyList<BleService> Services { get; }

        public Task<IReadOnlyList<IService>> GetServicesAsync()
        {
            return Task.FromResult<IReadOnlyList<IService>>(Services.Cast<IService>().ToList());
        }

        /// <summary>
        /// Null when the device has no such service.
        /// </summary>
        public Task<IService> GetServiceAsync(Guid id)
        {
            return Task.FromResult<IService>(Services.FirstOrDefault(s => s.Id == id));
        }
    }
}
