// Stand-in for the Plugin.BLE package: a GATT characteristic that keeps what is written to it and notifies what the device sends.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    /// <summary>
    /// Writes are recorded in Writes; Reply, when set, answers each write with a package the
    /// device sends back. A package the device sends reaches ValueUpdated only after
    /// StartUpdatesAsync.
    /// </summary>
    public class BleCharacteristic : ICharacteristic
    {
        private bool _isUpdating;

        public BleCharacteristic(Guid id, byte[] value = null)
        {
            Id = id;
            Value = value;
        }

        public Guid Id { get; }

        public byte[] Value { get; private set; }

        public string StringValue => Value == null ? null : Encoding.UTF8.GetString(Value);

        public IList<byte[]> Writes { get; } = new List<byte[]>();

        public Func<byte[], byte[]> Reply { get; set; }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Value);
        }

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            Writes.Add(data);
            var reply = Reply?.Invoke(data);
            if (reply != null)
            {
                Notify(reply);
            }

            return Task.FromResult(true);
        }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            _isUpdating = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The device sends a package: it becomes the value and is notified if updates are on.
        /// </summary>
        public void Notify(byte[] value)
        {
            Value = value;
            if (_isUpdating)
            {
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
