using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models;
using TeltaVia.ViewModels.Commands;

namespace TeltaVia.Services.Control.CommandExecutor
{
    /// <summary>
    /// Contract for sending a command by the given transport.
    /// </summary>
    public interface ICommandExecutor
    {
        Task<bool> ExecuteAsync(CommandViewModel command, CommandTransport transport, CancellationToken ct);
    }
}
