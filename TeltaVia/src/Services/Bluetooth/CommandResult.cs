/*
 * Immutable record of one parsed control notification: the command type, whether its status byte
 * was zero, and the event byte.
 */
namespace TeltaVia.Services.Bluetooth
{
    public class CommandResult
    {
        public CommandResult(CommandsEnum command, bool isSuccess, int eventResult)
        {
            Command = command;
            IsSuccess = isSuccess;
            EventResult = eventResult;
        }

        public CommandsEnum Command { get; }
        public bool IsSuccess { get; }
        public int EventResult { get; }
    }
}
