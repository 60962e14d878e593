using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.DeviceStates;

namespace TeltaVia.Services.Bluetooth
{
    /// <summary>
    /// Contract for the Bluetooth link to the alarm unit: its state, events and commands.
    /// </summary>
    public interface IStarlineBleProvider
    {
        bool IsReady { get; }
        bool IsAvailable { get; }
        bool IsBleEnabled { get; set; }
        event EventHandler<DeviceState> DeviceStateChanged;
        event EventHandler<bool> BluetoothStateChanged;
        event EventHandler<bool> OnDeviceConnectedStateChanged;
        event EventHandler<CommandResult> CommandCompleted;
        Task ConnectAsync(string serialNumber = "");
        Task DisconnectAsync();
        Task<bool> PostCommandAsync(CommandsEnum command, CancellationToken ct);
    }
}
