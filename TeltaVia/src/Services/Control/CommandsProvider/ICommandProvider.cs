/*
 * Declares the contract for the active device's commands and command groups: loading both lists,
 * sending a command with a ccodeValue, keeping a quick-access mark on each command and group, and
 * mapping a command id to a Bluetooth CommandsEnum value.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Shared;
using TeltaVia.Models.Commands;
using TeltaVia.Services.Bluetooth;

namespace TeltaVia.Services.Control.CommandsProvider
{
    /// <summary>
    /// Contract for the active device's commands and command groups, their quick-access marks and
    /// sending a command over the internet.
    /// </summary>
    public interface ICommandProvider
    {
        Task<IEnumerable<GroupCommand>> GetGroupCommandsAsync(CancellationToken ct);
        Task<IEnumerable<Command>> GetCommandsAsync(CancellationToken ct);
        Task<CommandStatus> SendCommandAsync(Command command, string ccodeValue, CancellationToken ct);
        /// <summary>
        /// Marks are read and written synchronously, while the lists of marked items come back from
        /// async calls that take a cancellation token.
        /// </summary>
        bool GetCommandQuickAccessState(Command command);
        void SetCommandQuickAccessState(Command command, bool value);
        Task<IEnumerable<Command>> GetQuickAccessedCommandsAsync(CancellationToken ct);
        bool GetGroupCommandQuickAccessState(GroupCommand groupCommand);
        void SetGroupCommandQuickAccessState(GroupCommand groupCommand, bool value);
        Task<IEnumerable<GroupCommand>> GetQuickAccessedGroupCommandsAsync(CancellationToken ct);
        /// <summary>
        /// The returned CommandsEnum is the type IStarlineBleCommandExecutor.ExecuteAsync takes.
        /// </summary>
        CommandsEnum GetStarlineBleCommand(string commandId);
    }
}
