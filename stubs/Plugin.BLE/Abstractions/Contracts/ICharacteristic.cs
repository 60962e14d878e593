// Stand-in for the Plugin.BLE package: a GATT characteristic.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface ICharacteristic
    {
        byte[] Value { get; }

        string StringValue { get; }

        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        Task<byte[]> ReadAsync(CancellationToken cancellationToken = default);

        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);

        Task StartUpdatesAsync(CancellationToken cancellationToken = default);
    }
}
