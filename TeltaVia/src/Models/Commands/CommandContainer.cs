/*
 * Immutable pairing of a command model with a flag that says whether it came from a long click.
 */
namespace TeltaVia.Models.Commands
{
    public class CommandContainer
    {
        public CommandContainer(Command command, bool isLongClicked)
        {
            Command = command;
            IsLongClicked = isLongClicked;
        }

        public Command Command { get; }

        public bool IsLongClicked { get; }
    }
}
