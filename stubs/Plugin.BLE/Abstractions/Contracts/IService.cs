// Stand-in for the Plugin.BLE package: a GATT service.
using System;
using System.Threading.Tasks;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IService
    {
        Guid Id { get; }

        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }
}
