/*
 * Presents one command to a view with copied command fields plus two pieces of state that behave
 * differently. IsDisabled is kept locally and raises a change notification. IsQuickAccess is not
 * stored here at all; it is read from and written to the command provider, keyed by the Command
 * instance.
 */
using System;
using TeltaVia.Models.Commands;
using TeltaVia.Services.Control.CommandsProvider;

namespace TeltaVia.ViewModels.Commands
{
    public class CommandViewModel : NotifyPropertyChanged
    {
        private readonly ICommandProvider _commandProvider;
        private bool _isDisabled;

        public CommandViewModel(ICommandProvider commandProvider)
        {
            _commandProvider = commandProvider;
        }

        /// <summary>
        /// This is the provider's lookup key for quick-access state, so it must be set before
        /// IsQuickAccess is read or written.
        /// </summary>
        public Command Command { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public string ShortTitle { get; set; }
        public string Format { get; set; }
        public string Provider { get; set; }
        public string SmsFormat { get; set; }
        public string TemplateId { get; set; }
        public bool Visible { get; set; }
        public long Order { get; set; }
        public string Call { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string FlatIcon { get; set; }
        public string SmsBody { get; set; }
        public bool IsCCodeRequired { get; set; }
        public string Condition { get; set; }
        public string Group { get; set; }
        public string ConditionName { get; set; }
        public bool? ConditionValue { get; set; }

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

        /// <summary>
        /// The setter writes through to the provider and then invokes QuickAccessChanged when one
        /// is set; no PropertyChanged is raised for IsQuickAccess.
        /// </summary>
        public bool IsQuickAccess
        {
            get => _commandProvider.GetCommandQuickAccessState(Command);
            set
            {
                _commandProvider.SetCommandQuickAccessState(Command, value);
                QuickAccessChanged?.Invoke();
            }
        }
    }
}
