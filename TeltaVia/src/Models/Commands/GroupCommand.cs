/*
 * Model holding a key and a title for a command group.
 */
using TeltaVia.ViewModels;

namespace TeltaVia.Models.Commands
{
    public class GroupCommand : NotifyPropertyChanged
    {
        public string Key { get; set; }

        public string Title { get; set; }
    }
}
