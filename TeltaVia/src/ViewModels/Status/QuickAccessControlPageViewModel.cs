/*
 * Builds a quick-access list of device commands and returns the one the user taps to the opener
 * through ResultSource. RefreshAsync loads commands and group commands from the caching provider
 * and keeps visible commands of quick-access groups. Where a group has several commands with
 * conditions, it picks the one whose condition matches the device's main state. That state comes
 * from InitializeAsync's first parameter, or else from the device state provider. Tapping,
 * long-pressing or closing sets the result and then closes the page, and an empty list offers to
 * open the command settings page instead.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Resources;
using TeltaVia.Models.Commands;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Control.CommandsProvider;
using TeltaVia.Services.Device;
using TeltaVia.Extensions;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.State;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.Settings;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace TeltaVia.ViewModels.State
{
    public class QuickAccessControlPageViewModel : BasePageViewModel, IResultPageViewModel<CommandContainer>
    {
        private readonly IToastPresenter _toastPresenter;
        private readonly ICachingCommandProvider _commandProvider;
        private readonly IViewModelPresenter _viewModelPresenter;

        private readonly IDeviceStateProvider _deviceStateProvider;
        private readonly IActiveDevice _activeDevice;
        private readonly IUserInteraction _userInteraction;

        /// <summary>
        /// Completed with a CommandContainer after a tap or long press, or with null when the page
        /// is closed or the settings prompt is accepted.
        /// </summary>
        public AsyncResultSource<CommandContainer> ResultSource { get; } = new AsyncResultSource<CommandContainer>();

        /// <summary>
        /// Starts true so the first ResumeAsync loads the list; it is reset to false afterward, so
        /// set it true again to reload on the next resume.
        /// </summary>
        public bool ShouldRefresh { get; set; } = true;

        public QuickAccessControlPageViewModel(IToastPresenter toastPresenter,
            ICachingCommandProvider commandProvider,
            IViewModelPresenter viewModelPresenter,
            IDeviceStateProvider deviceStateProvider,
            IActiveDevice activeDevice,
            IUserInteraction userInteraction)
        {
            _toastPresenter = toastPresenter;
            _commandProvider = commandProvider;
            _viewModelPresenter = viewModelPresenter;

            _deviceStateProvider = deviceStateProvider;
            _activeDevice = activeDevice;
            _userInteraction = userInteraction;

            CloseCommand = new AsyncCommand(Close, CanClose);

            ExecuteCommand = new AsyncCommand<CommandViewModel>(ExecuteAsync, CanExecute);

            ExecuteLongClickCommand = new AsyncCommand<CommandViewModel>(ExecuteLongClickAsync, CanExecuteLongClick);
        }

        public override Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            // Only a DeviceState in the first position is used; any other value, or no parameters,
            // leaves DeviceState as it was, and RefreshAsync then fetches the state itself.
            var deviceState = parameters.Any() ? parameters.GetValue(0) as DeviceState : null;

            if (deviceState == null)
            {
                return base.InitializeAsync(ct, parameters);
            }

            DeviceState = deviceState;

            return base.InitializeAsync(ct, parameters);
        }

        public override async Task ResumeAsync()
        {
            if (ShouldRefresh)
            {
                await RefreshAsync(CancellationToken.None);
                // Cleared even when RefreshAsync hit an error, because RefreshAsync catches its
                // exceptions instead of throwing them.
                ShouldRefresh = false;
            }

            await base.ResumeAsync();
        }

        public async Task RefreshAsync(CancellationToken ct)
        {
            try
            {
                var commands = (await _commandProvider.GetCommandsAsync(ct)).ToList();
                var groupCommands = (await _commandProvider.GetGroupCommandsAsync(ct)).ToList();

                // Copied into a local so that a fetched fallback state is used for matching
                // without being assigned to the DeviceState property.
                var deviceState = DeviceState;
                
                if (deviceState == null)
                {
                    deviceState = await _deviceStateProvider.GetDeviceStateAsync(_activeDevice.DeviceId, ct, true);
                }

                var commandSource = new List<CommandViewModel>();

                foreach (var groupCommand in groupCommands.Select(g => g.ToViewModel(null)).ToList())
                {
                    if (groupCommand.IsQuickAccess)
                    {
                        // A group holds only the visible commands whose GroupId equals the group's
                        // Key; a quick-access group with none adds nothing.
                        var groupedCommands = commands.Where(c => c.GroupId == groupCommand.Key && c.Visible).ToList();

                        if (groupedCommands.Any())
                        {
                            // A lone command is shown as is, without checking its condition.
                            if (groupedCommands.Count == 1)
                            {
                                commandSource.AddRange(groupedCommands.Select(c => c.ToViewModel(null)).ToList());
                            }
                            else
                            {
                                var group = groupedCommands.Select(c => c.ToViewModel(null)).ToList();

                                // Unconditional commands are added in order until the first
                                // command that has a Condition; that one starts a search over the
                                // whole group and the loop then stops. Example: for [A without
                                // condition, B, C with conditions], A is added, then the first
                                // group command whose ConditionName is a MainState key mapped to
                                // its ConditionValue.
                                foreach (var command in group)
                                {
                                    if (command.Condition == null)
                                    {
                                        commandSource.Add(command);
                                    }
                                    else
                                    {
                                        // FirstOrDefault returns null when no command's condition
                                        // matches the main state, and then nothing is added to
                                        // the list.
                                        var matchedCommand = group.FirstOrDefault(c =>
                                        {
                                            if (deviceState.MainState.ContainsKey(c.ConditionName))
                                            {
                                                return deviceState.MainState[c.ConditionName] == c.ConditionValue;
                                            }

                                            return false;
                                        });
                                        if (matchedCommand != null)
                                        {
                                            commandSource.Add(matchedCommand);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // When nothing qualifies, the previous Commands list stays and the user is asked
                // instead; the dialog is not awaited, so RefreshAsync returns before the answer.
                if (commandSource.Any())
                {
                    Commands = commandSource.ToList();
                }

                else
                {
                    ShowQuickCommandsNotFoundDialog(ct);
                }

            }
            catch (System.Exception ex)
            {
                // Any failure, including cancellation through ct, is shown as a toast and logged
                // instead of reaching ResumeAsync.
                _toastPresenter.ShowToast(ex.Message);
                _log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Being async void, its exceptions are not caught by RefreshAsync's handler. On Yes, this
        /// page closes with a null result before the settings page opens.
        /// </summary>
        private async void ShowQuickCommandsNotFoundDialog(CancellationToken ct)
        {
            if (await _userInteraction.ShowConfirmationAsync(Strings.QuickCommandsNotFound, Strings.WarningTitle, Strings.YesText, Strings.NoText))
            {
                await Close(ct);
                await _viewModelPresenter.OpenViewModelAsync<ControlCommandSettingsPageViewModel>(ct);
            }
        }



        private List<CommandViewModel> _commands = new List<CommandViewModel>();

        /// <summary>
        /// The setter replaces the whole list and raises a change notification; changing the list
        /// in place would raise none.
        /// </summary>
        public List<CommandViewModel> Commands
        {
            get => _commands;
            set
            {
                _commands = value;
                OnPropertyChanged(nameof(Commands));
            }
        }



        private DeviceState _deviceState;

        public DeviceState DeviceState
        {
            get => _deviceState;
            set
            {
                _deviceState = value;
                OnPropertyChanged(nameof(DeviceState));
            }
        }



        public AsyncCommand CloseCommand { get; }

        private async Task Close(CancellationToken ct)
        {
            // Null tells the awaiting opener that no command was chosen; the result is set before
            // the delay, so a cancelled token ends the call before the close while the result is
            // already delivered.
            ResultSource.SetResult(null);
            await Task.Delay(50, ct);
            await _viewModelPresenter.CloseViewModelAsync(this, false);
        }

        private bool CanClose()
        {
            return true;
        }



        public AsyncCommand<CommandViewModel> ExecuteCommand { get; set; }

        private async Task ExecuteAsync(CommandViewModel commandViewModel, CancellationToken ct)
        {
            HapticFeedback.Perform(HapticFeedbackType.LongPress);
            // The false flag marks a normal tap; this path closes the page without the 50 ms delay
            // that Close uses.
            ResultSource.SetResult(new CommandContainer(commandViewModel.Command, false));
            await _viewModelPresenter.CloseViewModelAsync(this, false);
        }

        private bool CanExecute(CommandViewModel command)
        {
            return true;
        }



        public AsyncCommand<CommandViewModel> ExecuteLongClickCommand { get; set; }

        private async Task ExecuteLongClickAsync(CommandViewModel commandViewModel, CancellationToken ct)
        {
            HapticFeedback.Perform(HapticFeedbackType.LongPress);
            // Same as ExecuteAsync except that the CommandContainer flag is true for a long press.
            ResultSource.SetResult(new CommandContainer(commandViewModel.Command, true));
            await _viewModelPresenter.CloseViewModelAsync(this, false);
        }

        private bool CanExecuteLongClick(CommandViewModel command)
        {
            return true;
        }
    }
}
