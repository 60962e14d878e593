using System.Threading.Tasks;
using TeltaVia.Services.Bluetooth;

namespace TeltaVia.Services.Control.CommandExecutor
{
    /// <summary>
    /// Contract for sending a command to the unit over Bluetooth.
    /// </summary>
    public interface IStarlineBleCommandExecutor
    {
        Task<bool> ExecuteAsync(CommandsEnum bleCommand);
    }
}
