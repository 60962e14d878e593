/*
 * Group counterpart of CommandViewModel: IsDisabled is stored here and raises a change
 * notification. IsQuickAccess reads and writes the provider's state for the assigned GroupCommand,
 * and its setter then invokes QuickAccessChanged.
 */
using TeltaVia.Models.Commands;
using System;
using TeltaVia.Services.Control.CommandsProvider;

namespace TeltaVia.ViewModels.Commands
{
    public class GroupCommandViewModel : NotifyPropertyChanged
    {
        private readonly ICommandProvider _commandProvider;
        private bool _isDisabled;
        public GroupCommandViewModel(ICommandProvider commandProvider)
        {
            _commandProvider = commandProvider;
        }

        /// <summary>
        /// Must be set before IsQuickAccess is used, since it is the provider's lookup key.
        /// </summary>
        public GroupCommand GroupCommand { get; set; }

        public string Key { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }

        public bool IsDisabled
        {
            get => _isDisabled;
            set
            {
                _isDisabled = value;
                OnPropertyChanged(nameof(IsDisabled));
            }
        }

        public Action QuickAccessChanged { get; set; }

        public bool IsQuickAccess
        {
            get => _commandProvider.GetGroupCommandQuickAccessState(GroupCommand);
            set
            {
                _commandProvider.SetGroupCommandQuickAccessState(GroupCommand, value);
                QuickAccessChanged?.Invoke();
            }
        }
    }
}
