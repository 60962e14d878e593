using TeltaVia.Models;
using TeltaVia.ViewModels.Commands;

namespace TeltaVia.Services.Control.CommandExecutor
{
    /// <summary>
    /// Contract for choosing how a command is sent: internet, SMS or call.
    /// </summary>
    public interface ICommandTransportSelector
    {
        CommandTransport SelectTransport(CommandViewModel command, bool isLongClick);
        CommandTransport SelectNoInternetTransport(CommandViewModel command);
    }
}
