/*
 * Backs the command control page. It loads the command list through the caching provider, turns
 * the visible commands into ordered CommandViewModel items, and runs a command on tap or long
 * press. Loading on resume happens only while ShouldRefresh is set; the flag starts true and is
 * set again by each DeviceSelectedMessage, so switching devices reloads on the next resume.
 * Execution first tries a Starline BLE command, then picks a transport, and after success switches
 * the refresh timer to Often. IsCommandExecuting is shared by both execute paths, so only one
 * command runs at a time.
 */
using MonkeyCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Exceptions;
using TeltaVia.Messages;
using TeltaVia.Models;
using TeltaVia.Models.Commands;
using TeltaVia.Resources;
using TeltaVia.Services.Bluetooth;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Control.CommandExecutor;
using TeltaVia.Services.Control.CommandsProvider;
using TeltaVia.Services.Device;
using TeltaVia.Services.DisplayInfo;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Tooltip;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Services.Widget;
using TeltaVia.ViewModels.Common;
using Xamarin.Essentials;

namespace TeltaVia.ViewModels.Commands
{
    public class ControlPageViewModel : BasePageViewModel
    {
        private readonly ICachingCommandProvider _cachingCommandProvider;
        private readonly ICommandTransportSelector _commandTransportSelector;
        private readonly ICommandExecutor _commandExecutor;
        private readonly IToastPresenter _toastPresenter;
        private readonly ShouldRefreshStateTimer _timer;
        private readonly ITooltipControlService _tooltipControlService;
        private readonly IRouter _router;
        private readonly IUserInteraction _userInteraction;
        private readonly IApplicationWidgetService _applicationWidgetService;
        private readonly IStarlineBleCommandExecutor _starlineBleCommandExecutor;

        /// <summary>
        /// Starts true so the first ResumeAsync loads commands; it is cleared after each refresh
        /// attempt, whether that attempt failed or not.
        /// </summary>
        public bool ShouldRefresh { get; set; } = true;

        public ControlPageViewModel(ICachingCommandProvider cachingCommandProvider,
                                    ICommandTransportSelector commandTransportSelector,
                                    Xamarin.Forms.IMessagingCenter messagingCenter,
                                    ICommandExecutor commandExecutor,
                                    IToastPresenter toastPresenter,
                                    ShouldRefreshStateTimer timer,
                                    ITooltipControlService tooltipControlService,
                                    IRouter router,
                                    IUserInteraction userInteraction,
                                    IApplicationWidgetService applicationWidgetService,
                                    IStarlineBleCommandExecutor starlineBleCommandExecutor)
        {
            _cachingCommandProvider = cachingCommandProvider;
            _commandTransportSelector = commandTransportSelector;
            _commandExecutor = commandExecutor;
            _toastPresenter = toastPresenter;
            _timer = timer;
            _tooltipControlService = tooltipControlService;
            _router = router;
            _userInteraction = userInteraction;
            _applicationWidgetService = applicationWidgetService;
            _starlineBleCommandExecutor = starlineBleCommandExecutor;

            UpdateCommand = new AsyncCommand(UpdateAsync);
            ExecuteCommand = new AsyncCommand<CommandViewModel>(ExecuteAsync);
            ExecuteLongClickCommand = new AsyncCommand<CommandViewModel>(ExecuteLongClickAsync);

            // Only messages sent by an IActiveDevice under the "DeviceSelectedMessage" name reach
            // OnDeviceSelected, which just marks the list stale for the next resume.
            messagingCenter.Subscribe<IActiveDevice, DeviceSelectedMessage>(
                this,
                "DeviceSelectedMessage",
                OnDeviceSelected);
        }

        private void OnDeviceSelected(IActiveDevice activeDevice, DeviceSelectedMessage message)
        {
          ShouldRefresh = true;
        }

        /// <summary>
        /// The order matters: refresh if due, rebuild the list, let the base resume run, then
        /// possibly show the tooltip. None of these awaits uses a cancellable token.
        /// </summary>
        public override async Task ResumeAsync()
        {
            if (ShouldRefresh)
            {
                await RefreshAsync(CancellationToken.None);
                // Cleared even when RefreshAsync failed, since it swallows errors; the next reload
                // then waits for another device selection or an explicit update.
                ShouldRefresh = false;
            }

            // Built on every resume, even without a refresh, so the list matches the cached
            // commands.
            BuildCommands();

            await base.ResumeAsync();
            
            await DoTooltipControl(CancellationToken.None);
        }

        /// <summary>
        /// Failures are logged and shown as a toast instead of thrown, and _commandsList keeps its
        /// previous value (null before the first success). IsLoading is reset in finally on every
        /// path.
        /// </summary>
        private async Task RefreshAsync(CancellationToken ct)
        {
            try
            {
                _log.Error($"RefreshAsync: Started.");
                IsLoading = true;
                _commandsList = await _cachingCommandProvider
                    .GetCommandsAsync(ct);
                _log.Error($"RefreshAsync: Finished.");
            }
            catch (Exception ex)
            {
                _log.Error($"RefreshAsync: Failed, {ex.Message}.");
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Raw list from the last successful refresh; BuildCommands derives Commands from it.
        /// </summary>
        IEnumerable<Command> _commandsList;

        List<CommandViewModel> _commands;
        public List<CommandViewModel> Commands
        {
            get => _commands;
            set
            {
                _commands = value;
                OnPropertyChanged(nameof(Commands));
            }
        }

        bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Guard shared by ExecuteAsync and ExecuteLongClickAsync; a second tap while a command
        /// runs is ignored, not queued.
        /// </summary>
        private bool _isCommandExecuting;
        public bool IsCommandExecuting
        {
            get => _isCommandExecuting;
            set
            {
                _isCommandExecuting = value;
                OnPropertyChanged(nameof(IsCommandExecuting));
            }
        }
         
        #region UpdateCommand

        public AsyncCommand UpdateCommand { get; set; }
        /// <summary>
        /// Unlike ResumeAsync, this reloads regardless of ShouldRefresh and leaves that flag as it
        /// is, clearing the provider cache first.
        /// </summary>
        async Task UpdateAsync(CancellationToken ct)
        {
            _cachingCommandProvider.ClearCache();
            await RefreshAsync(ct);
            BuildCommands();
        }

        /// <summary>
        /// The visible commands in order; quick-access callbacks are not wired (null). A null
        /// command list leaves Commands null.
        /// </summary>
        private void BuildCommands()
        {
            // OrderBy is stable, so commands with equal Order keep the provider's sequence.
            Commands = _commandsList?
                .Where(c => c.Visible)
                .Select(c => c.ToViewModel(null))
                .OrderBy(c => c.Order).ToList();
        }

        #endregion

        #region ExecuteCommand

        public AsyncCommand<CommandViewModel> ExecuteCommand { get; set; }

        /// <summary>
        /// BLE is tried when the provider is Starline, a BLE link exists and the template maps to a
        /// BLE command; otherwise a transport is chosen by connectivity. Differs from
        /// ExecuteLongClickAsync only in passing false to SelectTransport.
        /// </summary>
        async Task ExecuteAsync(CommandViewModel command, CancellationToken ct)
        {
            // The check and the set both happen before the first await, so a second call on the
            // same thread cannot slip between them.
            if (IsCommandExecuting)
                return;

            IsCommandExecuting = true;

            try
            {
                _log.Debug($"ExecuteAsync: Started.");

                HapticFeedback.Perform(HapticFeedbackType.LongPress);

                if (App.IsProviderStarline && HasBleConnection)
                {
                    // USER_CMD_NONE means the template has no BLE equivalent, and execution falls
                    // through to the network path.
                    var starlineCommand = _cachingCommandProvider.GetStarlineBleCommand(command.TemplateId);
                    if (starlineCommand != CommandsEnum.USER_CMD_NONE)
                    {
                        if (await _starlineBleCommandExecutor.ExecuteAsync(starlineCommand))
                        {
                            _toastPresenter.ShowToast("Команда выполнена по BLE");
                            _applicationWidgetService.UpdateWidget();
                        }
                        // Returns whether or not the BLE command succeeded, so a mapped command
                        // never falls back to Internet or SMS. The toast and widget update happen
                        // only on success.
                        return;
                    }
                }

                // Online, SelectTransport chooses with the long-click flag false; offline, only
                // SelectNoInternetTransport is asked.
                var transport = HasInternetConnection ?_commandTransportSelector.SelectTransport(command,false) : _commandTransportSelector.SelectNoInternetTransport(command);

                // The offline case with no transport stops here with an alert.
                if (!HasInternetConnection && transport == CommandTransport.None)
                {
                    await ExecuteCommandWarning();
                    _log.Debug($"ExecuteAsync: No transport in offline mode.");

                    return;
                }

                Vibration.Vibrate();

                // An SMS success only speeds up the timer; no toast or widget update follows,
                // unlike an Internet success below.
                if (transport == CommandTransport.SMS)
                {
                    if (await _commandExecutor.ExecuteAsync(command, transport, ct))
                        if (_timer != null)
                            _timer.Mode = ShouldRefreshStateTimerMode.Often;
                }
                else
                {
                    if (await _commandExecutor.ExecuteAsync(command, transport, ct))
                    {
                        if (_timer != null)
                            _timer.Mode = ShouldRefreshStateTimerMode.Often;

                        // Transports other than Internet and SMS get the faster timer but no toast
                        // or widget update.
                        if (transport == CommandTransport.Internet)
                        {
                            _toastPresenter.ShowToast(Resources.Strings.CommandSentMessage);
                            _applicationWidgetService.UpdateWidget();
                        }
                    }
                }

                _log.Debug($"ExecuteAsync: Finsihed.");
            }
            catch (NoInternetConnectionException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation and NoInternetConnectionException end silently; any other exception
                // reaches here and its message is shown as a toast.
                _log.Error($"ExecuteAsync: Failed, {ex.Message}.");
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                // Always cleared, so later taps are accepted, including after an early return from
                // the BLE or offline branch.
                IsCommandExecuting = false;
            }
        }
        #endregion

        #region ExecuteLongClickCommand

        public AsyncCommand<CommandViewModel> ExecuteLongClickCommand { get; set; }

        /// <summary>
        /// Mirrors ExecuteAsync step for step; the one difference is the true passed to
        /// SelectTransport.
        /// </summary>
        async Task ExecuteLongClickAsync(CommandViewModel command, CancellationToken ct)
        {
            if (IsCommandExecuting)
                return;

            IsCommandExecuting = true;

            try
            {
                _log.Error($"ExecuteLongClickAsync: Started.");

                HapticFeedback.Perform(HapticFeedbackType.LongPress);

                if (App.IsProviderStarline && HasBleConnection)
                {
                    var starlineCommand = _cachingCommandProvider.GetStarlineBleCommand(command.TemplateId);
                    if (starlineCommand != CommandsEnum.USER_CMD_NONE)
                    {
                        if (await _starlineBleCommandExecutor.ExecuteAsync(starlineCommand))
                        {
                            _toastPresenter.ShowToast("Команда выполнена по BLE");
                            _applicationWidgetService.UpdateWidget();
                        }
                        return;
                    }
                }

                // true marks this as a long click for transport selection.
                var transport = HasInternetConnection ? _commandTransportSelector.SelectTransport(command, true) : _commandTransportSelector.SelectNoInternetTransport(command);

                if (!HasInternetConnection && transport == CommandTransport.None)
                {
                    await ExecuteCommandWarning();
                    _log.Debug($"ExecuteAsync: No transport in offline mode.");

                    return;
                }

                Vibration.Vibrate();

                if (transport == CommandTransport.SMS)
                {
                    if (await _commandExecutor.ExecuteAsync(command, transport, ct))
                    {
                        if (_timer != null)
                            _timer.Mode = ShouldRefreshStateTimerMode.Often;
                    }
                }
                else
                {
                    if (await _commandExecutor.ExecuteAsync(command, transport, ct))
                    {
                        if (_timer != null)
                            _timer.Mode = ShouldRefreshStateTimerMode.Often;

                        if (transport == CommandTransport.Internet)
                        {
                            _toastPresenter.ShowToast(Resources.Strings.CommandSentMessage);
                            _applicationWidgetService.UpdateWidget();
                        }
                    }
                }
               
                _log.Error($"ExecuteLongClickAsync: Finsihed.");
            }
            catch (NoInternetConnectionException)
            {

            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _log.Error($"ExecuteLongClickAsync: Failed, {ex.Message}.");
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                IsCommandExecuting = false;
            }
        }
        /// <summary>
        /// Shown when offline and no transport can carry the command; the alert text is fixed here
        /// rather than taken from Strings.
        /// </summary>
        private async Task ExecuteCommandWarning()
        {
            await _userInteraction.ShowAlertAsync("Нет возможности выполнить команду без Интернет-соединения", Strings.WarningTitle, "OK");
        }
    #endregion
        /// <summary>
        /// Returns unless the service says the tooltip is still needed and
        /// App.IsProviderMagicSystems is true. It then waits one second and routes to the tooltip
        /// page. The tooltip is recorded as shown only when the route yields true; false leaves it
        /// to be offered again on a later resume.
        /// </summary>
        private async Task DoTooltipControl(CancellationToken ct)
        {
            if (!_tooltipControlService.NeedToShowTooltip(typeof(ControlPageViewModel)))
            {
                return;
            }
            if (!App.IsProviderMagicSystems)
            {
                return;
            }
            // After ConfigureAwait(false), the routing call and TooltipHasShown run without the
            // captured synchronization context, typically on a thread-pool thread.
            await Task.Delay(1000, ct)
                .ConfigureAwait(false);
            var ok = await _router.RouteAsync<bool>(
                Routes.TooltipControlPage(),
                ct)
                .ConfigureAwait(false);
            if (ok)
            {
                _tooltipControlService.TooltipHasShown(typeof(ControlPageViewModel));
            }
        }
    }
    
}
