// Stand-in for the Plugin.BLE package: a GATT service of a stand-in device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public class BleService : IService
    {
        public BleService(Guid id, params BleCharacteristic[] characteristics)
        {
            Id = id;
            Characteristics = characteristics;
        }

        public Guid Id { get; }

        public IReadOnlyList<BleCharacteristic> Characteristics { get; }

        /// <summary>
        /// Null when the service has no such characteristic.
        /// </summary>
        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult<ICharacteristic>(Characteristics.FirstOrDefault(c => c.Id == id));
        }
    }
}
