/*
 * Drives the vehicle state screen. It loads the active device's state and keeps it current through
 * a shared refresh timer while the page is shown. It also merges state pushed over a BLE link, and
 * polling pauses while that link is up. InitializeAsync shows a first load, refreshes again, and
 * resumes the timer. It then runs the sign-in prompt, the update page and command caching in that
 * order. Each poll recomputes a run countdown from today's start event and checks for a current
 * freeze SIM order. Quick-access commands go over BLE when they are mapped and connected,
 * otherwise over the selected transport, with FabIsBlocked preventing overlapping runs.
 */
using FluentValidation;
using FluentValidation.Resources;
using Newtonsoft.Json.Linq;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api;
using TeltaVia.Api.Exceptions;
using TeltaVia.Api.Extensions;
using TeltaVia.Exceptions;
using TeltaVia.Messages;
using TeltaVia.Models;
using TeltaVia.Models.Commands;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Models.Events;
using TeltaVia.Models.SimCard;
using TeltaVia.Services;
using TeltaVia.Services.Bluetooth;
using TeltaVia.Services.Bluetooth.Logger;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Control.CommandExecutor;
using TeltaVia.Services.Control.CommandsProvider;
using TeltaVia.Services.Device;
using TeltaVia.Services.Events.EventProvider;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.Settings;
using TeltaVia.Services.SimCard;
using TeltaVia.Services.State;
using TeltaVia.Services.Tooltip;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Services.Widget;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.Common;
using TeltaVia.ViewModels.Stats;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TeltaVia.ViewModels.State
{
    public class StatePageViewModel : BasePageViewModel
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IToastPresenter _toastPresenter;
        private readonly IDeviceStateProvider _deviceStateProvider;
        private readonly IActiveDevice _activeDevice;
        /// <summary>
        /// Shared refresh timer. RefreshAsync is its callback only while subscribed, and a
        /// successful command raises its Mode to Often.
        /// </summary>
        private readonly ShouldRefreshStateTimer _timer;
        private readonly ICachingCommandProvider _commandProvider;
        private readonly ITooltipControlService _tooltipControlService;
        private readonly IRouter _router;
        private readonly IApplicationWidgetService _applicationWidgetService;
        private readonly ICurrentUser _currentUser;
        private readonly IUserInteraction _userInteraction;
        private readonly IStarlineBleProvider _starlineBleProvider;
        private readonly IBleLogger _bleLogger;
        private readonly ICachingEventProvider _eventProvider;
        private readonly ISettingsService _settingsService;
        private readonly ISimCardProvider _simCardProvider;
        private readonly ICommandExecutor _commandExecutor;
        private readonly ICommandTransportSelector _commandTransportSelector;
        private readonly IStarlineBleCommandExecutor _starlineBleCommandExecutor;

        /// <summary>
        /// One-second ticker that decrements CountdownTimer. It is null whenever no countdown runs,
        /// and StartCountdownTimer creates it only when it is null, so repeated polls never stack
        /// tickers.
        /// </summary>
        private Timer _countdown;
        private bool _canTryToConnectBle;

        public StatePageViewModel(ShouldRefreshStateTimer timer,
            IViewModelPresenter viewModelPresenter,
            IToastPresenter toastPresenter,
            IDeviceStateProvider deviceStateProvider,
            IMessagingCenter messagingCenter,
            IActiveDevice activeDevice,
            ICachingCommandProvider commandProvider,
            ITooltipControlService tooltipControlService,
            IRouter router,
            IApplicationWidgetService applicationWidgetService,
            ICurrentUser currentUser,
            IUserInteraction userInteraction,
            IStarlineBleProvider starlineBleProvider,
            IBleLogger bleLogger,
            ICachingEventProvider eventProvider,
            ISettingsService settingsService,
            ISimCardProvider simCardProvider,
            ICommandExecutor commandExecutor,
            ICommandTransportSelector commandTransportSelector,
            IStarlineBleCommandExecutor starlineBleCommandExecutor)
        {
            _timer = timer;
            _viewModelPresenter = viewModelPresenter;
            _toastPresenter = toastPresenter;
            _deviceStateProvider = deviceStateProvider;
            _activeDevice = activeDevice;
            _commandProvider = commandProvider;
            _tooltipControlService = tooltipControlService;
            _router = router;
            _applicationWidgetService = applicationWidgetService;
            _currentUser = currentUser;
            _userInteraction = userInteraction;
            _starlineBleProvider = starlineBleProvider;
            _bleLogger = bleLogger;
            _eventProvider = eventProvider;
            _settingsService = settingsService;
            _simCardProvider = simCardProvider;
            _commandExecutor = commandExecutor;
            _commandTransportSelector = commandTransportSelector;
            _starlineBleCommandExecutor = starlineBleCommandExecutor;

            // Pushed BLE state reaches the page through this handler, apart from the refresh
            // timer.
            _starlineBleProvider.DeviceStateChanged += StarlineBleProviderOnDeviceStateChanged;

            // Only DeviceSelectedMessage sent by this activeDevice instance is delivered. It makes
            // the page refresh and re-cache commands for the newly selected device.
            messagingCenter.Subscribe<IActiveDevice, DeviceSelectedMessage>(
                this,
                nameof(DeviceSelectedMessage),
                OnDeviceSelected,
                activeDevice);

            // The CanExecute predicates read IsLoading, FabIsBlocked, connectivity and
            // CanTryToConnectBle. They are re-evaluated only where ChangeCanExecute is raised, in
            // IsLoading's setter and in OnConnectivityChanged.
            RouteQuickAccessControlCommand = new AsyncCommand(RouteQuickAccessControlAsync, CanRouteQuickAccessControl);
            RefreshCommand = new AsyncCommand(ManualRefreshAsync);
            SwitchToNextDevice = new Xamarin.Forms.Command(OnSwitchToNextDevice, CanSwitchToNextDevice);
            GoToParameterStateCommand = new AsyncCommand<ParameterState>(GoToParameterStateAsync, CanGoToParameterState);
            ConnectBleCommand = new AsyncCommand(ConnectBleAsync, CanConnectBle);
        }

        public bool CanTryToConnectBle
        {
            get => _canTryToConnectBle;
            set
            {
                _canTryToConnectBle = value;
                OnPropertyChanged(nameof(CanTryToConnectBle));
            }
        }

        /// <summary>
        /// The checks run in order. No provider gives false, and a ready provider gives true.
        /// Otherwise the result is true only when BLE is enabled and the app's provider flag is
        /// set. It runs on initialization and on resume, and ConnectBleCommand's CanExecute reads
        /// the result.
        /// </summary>
        public void CheckConnectBle()
        {
            if (_starlineBleProvider == null)
            {
                CanTryToConnectBle = false;
                return;
            }

            if (_starlineBleProvider.IsReady)
            {
                CanTryToConnectBle = true;
                return;
            }

            if (_starlineBleProvider != null && _starlineBleProvider.IsBleEnabled && App.IsProviderStarline)
            {
                CanTryToConnectBle = true;
                return;
            }

            CanTryToConnectBle = false;
        }

        private void StarlineBleProviderOnDeviceStateChanged(
            object sender, DeviceState bleDeviceState)
        {
            // An event handler has no caller to rethrow to, so failures go to the BLE log, a toast
            // and the error log.
            try
            {
                _bleLogger.Log("Получено состояние по BLE");

                // The provider merges the BLE state into its own state. The merged result replaces
                // DeviceState and rebuilds the derived guard, time and name values.
                var newDeviceState = _deviceStateProvider.GetDeviceStateWithBleDeviceStateMerge(bleDeviceState);
                DeviceState = newDeviceState;
                RefreshDeviceStateObjects(DeviceState);
                _bleLogger.Log("Синхронизация состояния по BLE завершена");
            }
            catch (Exception e)
            {
                _bleLogger.Log("Ошибка при синхронизации состояния по BLE\n" + e.Message);
                _toastPresenter.ShowToast(e.Message);
                _log.Error(e.Message, e);
            }

        }

        public override void StarlineBleProviderOnOnDeviceConnectedStateChanged(object sender, bool e)
        {
            // While the BLE link is up, the timer is paused and unsubscribed so server polling
            // stops. On disconnect, polling resumes with the current ShouldRefresh value.
            if (e)
            {
                PauseTimer();
            }
            else
            {
                ResumeTimer();
            }
            base.StarlineBleProviderOnOnDeviceConnectedStateChanged(sender, e);
        }

        public override Task ResumeAsync()
        {
            CheckConnectBle();
            // ResumeTimer reads ShouldRefresh before it is cleared below. A refresh request set by
            // InitializeAsync or OnDeviceSelected therefore reaches the timer once and is then
            // consumed.
            ResumeTimer();
            VehicleName = _activeDevice?.ObjectName;
            if (ShouldRefresh)
            {
                ShouldRefresh = false;
            }
            return base.ResumeAsync();
        }

        private void ResumeTimer()
        {
            // Subscribe comes before Resume so the timer has its callback. PauseTimer undoes both
            // in reverse order.
            _timer.Subscribe(RefreshAsync);
            _timer.Resume(ShouldRefresh);
        }

        public override Task PauseAsync()
        {
            PauseTimer();
            return base.PauseAsync();
        }

        private void PauseTimer()
        {
            _timer.Pause();
            _timer.Unsubscribe();
        }

        /// <summary>
        /// Serves as the timer callback and as the manual and device-selection refresh. It exits
        /// early when BLE supplies the state, and skips while the app is not active.
        /// </summary>
        private async Task RefreshAsync(CancellationToken ct)
        {
            try
            {
                if (HasBleConnection)
                {
                    return;
                }
                if (_activeDevice.DeviceId == null)
                {
                    // With no active device the page is hidden. It is shown again on the next
                    // successful poll.
                    IsVisible = false;
                    return;
                }

                if (!App.Current.IsActive)
                {
                    return;
                }

                var deviceState = await _deviceStateProvider.GetDeviceStateAsync(_activeDevice.DeviceId, ct, false);
                // This call is not awaited. The method is async void and handles its own errors,
                // so the freeze label can change after this method has moved on.
                CheckFreezingDeviceState(deviceState, ct);

                // The state objects, timer mode and widget change only when the fetched state
                // differs by Equals. For example, an unchanged state after a command keeps the
                // timer in Often mode until a changed state arrives.
                if (DeviceState == null || !DeviceState.Equals(deviceState))
                {
                    DeviceState = deviceState;
                    RefreshDeviceStateObjects(DeviceState);

                    if (_timer.Mode == ShouldRefreshStateTimerMode.Often)
                    {
                        await _timer.SwitchToNormalMode(ct);
                    }

                    _applicationWidgetService.UpdateWidget();
                }
                // The countdown, next-device flag and tooltip check run on every successful poll,
                // whether or not the state changed.
                await GetEventOnAutostartOrWebasto(ct);
                HasNextDevice = _activeDevice.HasNextDevice;

                if (!IsVisible)
                {
                    IsVisible = true;
                }
                await DoTooltipControl(ct);
            }
            catch (UserRequiredActionException)
            {
                // ignored
            }
            catch (NoInternetConnectionException)
            {
                // ignored
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            catch (ApiException e)
            {
                // 503 responses are dropped silently, while other API errors are shown and logged.
                // The silently caught exception types leave the page as it was.
                if (e.StatusCode != HttpStatusCode.ServiceUnavailable)
                {
                    _toastPresenter.ShowToast(e.Message);
                    _log.Error(e.Message, e);
                }
            }
            catch (Exception e)
            {
                _toastPresenter.ShowToast(e.Message);
                _log.Error(e.Message, e);
            }
        }

        public override async Task InitializeAsync(CancellationToken ct)
        {
            // Without an active device nothing loads, and IsVisible keeps its current value.
            if (_activeDevice.DeviceId == null)
            {
                return;
            }

            CheckConnectBle();

            try
            {
                // A first load is shown before RefreshAsync fetches again. The page fills even if
                // the second fetch is skipped or swallowed.
                DeviceState = await _deviceStateProvider.GetDeviceStateAsync(_activeDevice.DeviceId, ct, true);
                RefreshDeviceStateObjects(DeviceState);
                await RefreshAsync(ct);
                if (!IsVisible)
                {
                    IsVisible = true;
                }

                // Makes the ResumeAsync call below pass a refresh request to the timer.
                ShouldRefresh = true;

                await ResumeAsync();
                // These steps run only after the state is shown. An exception in one skips the
                // rest and is toasted, except when there is no internet.
                await AltAuthForce(ct);
                await ShowUpdatePage(ct);
                await CacheActiveDeviceCommands(ct);
            }
            catch (NoInternetConnectionException)
            {
                // ignored
            }
            catch (Exception e)
            {
                _toastPresenter.ShowToast(e.Message);
                _log.Error(e.Message, e);
            }
        }

        private async Task GetEventOnAutostartOrWebasto(CancellationToken ct)
        {
            // When neither main-state flag is on, the countdown is stopped and hidden.
            if (GetWebastoState(DeviceState.MainState) == false && GetAutostartState(DeviceState.MainState) == false)
            {
                _countdown?.DisposeAsync();
                _countdown = null;
                IsEnableAutostartTimer = false;
                return;
            }

            TimeSpan timerTimeSpan = TimeSpan.Zero;
            var evnt = new Event();

            // When both flags are on, the second block overwrites the image, the run length and
            // the event, so it wins. A missing event returns and leaves any running countdown as
            // it is.
            if (GetAutostartState(DeviceState.MainState))
            {
                TimerImage = "flat_3";
                timerTimeSpan = await _settingsService.GetAutostartTimeSpan(ct);
                evnt = await _eventProvider.GetStartEngineEvent(DateTime.Today, ct);
                if (evnt == null)
                {
                    return;
                }
            }

            if (GetWebastoState(DeviceState.MainState))
            {
                TimerImage = "flat_15";
                timerTimeSpan = await _settingsService.GetWebastoTimeSpan(ct);
                evnt = await _eventProvider.GetStartWebastoEvent(DateTime.Today, ct);
                if (evnt == null)
                {
                    return;
                }
            }

            // Both times get the same HoursOffset shift before they are compared. The current time
            // is converted to UTC first.
            evnt.OccurredAt = evnt.OccurredAt.AddHours(_currentUser.HoursOffset);

            var currentTime = DateTime.Now.ToUniversalTime();
            currentTime = currentTime.AddHours(_currentUser.HoursOffset);

            StartCountdownTimer(evnt.OccurredAt, currentTime, timerTimeSpan);
        }

        /// <summary>
        /// Only hour, minute and second are compared. For example, an event at 10:00:00, a current
        /// time of 10:05:30 and a run length of 20 minutes give 5:30 elapsed and 14:30 remaining.
        /// At 10:25:00 the result is minus 5 minutes, and the countdown is stopped.
        /// </summary>
        private void StartCountdownTimer(DateTime eventTime, DateTime currentTime, TimeSpan autostartOrWebastoWorkingTimeSpan)
        {
            var timeFromEvent = new TimeSpan(eventTime.Hour, eventTime.Minute, eventTime.Second);
            var timeNow = new TimeSpan(currentTime.Hour, currentTime.Minute, currentTime.Second);

            var difference = timeNow - timeFromEvent;
            var timerTimeSpan = autostartOrWebastoWorkingTimeSpan - difference;

            if (timerTimeSpan < TimeSpan.Zero)
            {
                _countdown?.Dispose();
                _countdown = null;
                IsEnableAutostartTimer = false;
                return;
            }
            CountdownTimer = timerTimeSpan;

            // An existing ticker keeps running and picks up the CountdownTimer value just set.
            // Each poll therefore resynchronises the remaining time.
            if (_countdown != null)
            {
                return;
            }
            // The ticker fires at once and then every 1000 ms on a thread-pool thread. At zero it
            // hides the countdown, but it keeps ticking until a later poll disposes it.
            _countdown = new Timer(_ =>
            {
                if (CountdownTimer > TimeSpan.Zero)
                {
                    CountdownTimer -= TimeSpan.FromSeconds(1);
                }
                else
                {
                    IsEnableAutostartTimer = false;
                }
            }, null, 0, 1000);

            IsEnableAutostartTimer = true;
        }

        /// <summary>
        /// A null map, a missing key or a null value all count as off.
        /// </summary>
        private bool GetAutostartState(Dictionary<string, bool?> autostart)
        {
            if (autostart == null)
            {
                return false;
            }
            if (!autostart.ContainsKey("autostart"))
            {
                return false;
            }

            return autostart["autostart"] ?? false;
        }

        /// <summary>
        /// Follows the same rules as GetAutostartState for its own key.
        /// </summary>
        private bool GetWebastoState(Dictionary<string, bool?> webasto)
        {
            if (webasto == null)
            {
                return false;
            }
            if (!webasto.ContainsKey("webasto"))
            {
                return false;
            }
            return webasto["webasto"] ?? false;
        }

        private async void CheckFreezingDeviceState(DeviceState deviceState, CancellationToken ct)
        {
            try
            {
                // The freeze label is set only for an offline device whose phone number matches a
                // "freeze" SIM order.
                if (!deviceState.IsOnline)
                {
                    // Both numbers go through ToApiPhoneNumber, so different formats of one number
                    // compare equal.
                    var simCardOrders = (await _simCardProvider.GetCurrentUserSimCardOrdersAsync("freeze", ct))
                        .Where(order => order.Number.ToApiPhoneNumber().Equals(_activeDevice.PhoneNumber.ToApiPhoneNumber()))
                        .ToList();

                    if (simCardOrders.Count == 0)
                    {
                        IsFreezeDevice = false;
                        return;
                    }

                    // The first order whose start and end Unix timestamps bracket now, inclusive,
                    // sets the label to its short start and end dates and stops the loop. Orders
                    // outside their window set false, and the loop goes on.
                    foreach (var order in simCardOrders)
                    {
                        if (order.StartServiceDate.FromUnixTimestamp() <= DateTime.Now &&
                            DateTime.Now <= order.EndServiceDate.FromUnixTimestamp())
                        {
                            IsFreezeDevice = true;
                            FreezingText = "Заморозка с " +
                                                 order.StartServiceDate.FromUnixTimestamp().ToShortDateString() +
                                                 " по " +
                                                 order.EndServiceDate.FromUnixTimestamp().ToShortDateString();
                            return;
                        }
                        else
                        {
                            IsFreezeDevice = false;
                        }
                    }
                }
                else
                {
                    IsFreezeDevice = false;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a failed order lookup, ends in a toast and a log entry,
                // because no caller awaits this method.
                _toastPresenter.ShowToast(e.Message);
                _log.Error(e.Message, e);
            }
        }

        private async Task AltAuthForce(CancellationToken ct)
        {
            // Once PIN sign-in is on, the prompt is never shown again.
            if (_currentUser.IsAltAuthByPin)
            {
                return;
            }

            _currentUser.AltAuthForceCount++;
            // The counter grows on each initialization, and the prompt shows only when count % 10
            // == 1. Counts 1, 11 and 21 prompt, while counts 2 to 10 are skipped.
            if (_currentUser.AltAuthForceCount % 10 != 1)
            {
                return;
            }

            var biometriaText = " ";
            // The wording adds the device's biometric option. Any other authentication type keeps
            // the single space, so the sentence still reads correctly.
            var resultTypeAuth = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
            if (resultTypeAuth == AuthenticationType.Face)
            {
                biometriaText = " или FaceID ";
            }
            if (resultTypeAuth == AuthenticationType.Fingerprint)
            {
                biometriaText = " или отпечатку пальца ";
            }

            var result = await _userInteraction.ShowConfirmationAsync(
                $"В целях повышения безопасности, рекомендуем настроить вход в приложение по PIN-коду{biometriaText}(изменить авторизацию можно в меню Настройки - Авторизация).",
                Resources.Strings.WarningTitle,
                @"Настроить PIN-код",
                Resources.Strings.CancelText);

            if (result)
            {
                // PIN sign-in is recorded only when the routed page returns true. Declining leaves
                // it off, and the counter keeps counting toward the next prompt.
                var isAlt = await _router.RouteAsync<bool>(Routes.AltAuth("Registration"), ct);
                if (isAlt)
                {
                    _currentUser.IsAltAuthByPin = true;
                }
            }
        }

        private void RefreshDeviceStateObjects(DeviceState deviceState)
        {
            // Accepts null. DeviceTime then becomes DateTime.MinValue, and GuardState is built
            // from a null guard state and false flags.
            DeviceTime = deviceState?.DeviceTime ?? DateTime.MinValue;
            GuardState = new GuardStateViewModel(deviceState?.GuardState, deviceState?.IsCardInside ?? false, deviceState?.IsAlert ?? false);
            VehicleName = _activeDevice.ObjectName;
        }


        private async void OnDeviceSelected(IActiveDevice device, DeviceSelectedMessage messag)
        {

            VehicleName = device?.ObjectName;
            HasNextDevice = device?.HasNextDevice ?? false;
            // Sets ShouldRefresh so the next resume hands a refresh request to the timer. It then
            // refreshes at once and re-caches commands, both without a cancellation token.
            ShouldRefresh = true;
            await RefreshAsync(CancellationToken.None);
            await CacheActiveDeviceCommands(CancellationToken.None);
        }

        private async Task CacheActiveDeviceCommands(CancellationToken ct)
        {
            if (_activeDevice?.DeviceId == null)
            {
                return;
            }

            // Device switching and the quick-access button stay blocked while both command lists
            // load. The finally block clears both, which also ends the block set by
            // OnSwitchToNextDevice when the selection message leads here.
            NextDeviceIsBlocked = true;
            FabIsBlocked = true;

            try
            {
                await _commandProvider.GetCommandsAsync(ct);
                await _commandProvider.GetGroupCommandsAsync(ct);
            }
            catch (NoInternetConnectionException)
            {
                // ignored
            }
            catch (Exception e)
            {
                _toastPresenter.ShowToast(e.Message);
                _log.Error(e.Message, e);
            }
            finally
            {
                NextDeviceIsBlocked = false;
                FabIsBlocked = false;
            }
        }

        public override void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Re-evaluates the commands whose CanExecute depends on HasInternetConnection.
            base.OnConnectivityChanged(sender, e);
            SwitchToNextDevice.ChangeCanExecute();
            GoToParameterStateCommand.ChangeCanExecute();
        }

        #region Universal

        /// <summary>
        /// One-shot refresh request, read by ResumeTimer and cleared in ResumeAsync.
        /// </summary>
        private bool ShouldRefresh { get; set; }

        private bool _isRefreshing;
        private bool _isLoading;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            // This setter raises no PropertyChanged. It only makes the quick-access command
            // re-check CanExecute.
            set
            {
                _isLoading = value;
                RouteQuickAccessControlCommand.ChangeCanExecute();
            }
        }

        private DeviceState _deviceState;
        private GuardStateViewModel _guardState;
        private string _vehicleName;
        private bool _isVisible;
        private bool _hasNextDevice;
        private DateTime _deviceTime;
        private bool _nextDeviceIsBlocked;
        private bool _fabIsBlocked;
        private TimeSpan _countdownTimer;
        private bool _isEnableAutostartTimer;
        private string _timerImage;
        private bool _isFreezeDevice;

        public DeviceState DeviceState
        {
            get => _deviceState;
            set
            {
                _deviceState = value;
                OnPropertyChanged(nameof(DeviceState));
            }
        }

        public GuardStateViewModel GuardState
        {
            get => _guardState;
            set
            {
                _guardState = value;
                OnPropertyChanged(nameof(GuardState));
            }
        }

        public string VehicleName
        {
            get => _vehicleName;
            set
            {
                _vehicleName = value;
                OnPropertyChanged(nameof(VehicleName));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public bool HasNextDevice
        {
            get => _hasNextDevice;
            set
            {
                _hasNextDevice = value;
                OnPropertyChanged(nameof(HasNextDevice));
            }
        }

        public DateTime DeviceTime
        {
            get => _deviceTime;
            set
            {
                _deviceTime = value;
                OnPropertyChanged(nameof(DeviceTime));
            }
        }

        public bool NextDeviceIsBlocked
        {
            get => _nextDeviceIsBlocked;
            set
            {
                _nextDeviceIsBlocked = value;
                OnPropertyChanged(nameof(NextDeviceIsBlocked));
            }
        }

        public bool FabIsBlocked
        {
            get => _fabIsBlocked;
            set
            {
                _fabIsBlocked = value;
                OnPropertyChanged(nameof(FabIsBlocked));
            }
        }

        public TimeSpan CountdownTimer
        {
            get => _countdownTimer;
            set
            {
                _countdownTimer = value;
                OnPropertyChanged(nameof(CountdownTimer));
            }
        }

        public bool IsEnableAutostartTimer
        {
            get => _isEnableAutostartTimer;
            set
            {
                _isEnableAutostartTimer = value;
                OnPropertyChanged(nameof(IsEnableAutostartTimer));
            }
        }

        public string TimerImage
        {
            get => _timerImage;
            set
            {
                _timerImage = value;
                OnPropertyChanged(nameof(TimerImage));
            }
        }

        public bool IsFreezeDevice
        {
            get => _isFreezeDevice;
            set
            {
                _isFreezeDevice = value;
                OnPropertyChanged(nameof(IsFreezeDevice));
            }
        }
        private string _freezingText;

        public string FreezingText
        {
            get => _freezingText;
            set
            {
                _freezingText = value;
                OnPropertyChanged(nameof(FreezingText));
            }
        }

        #endregion

        #region Refresh

        public AsyncCommand RefreshCommand { get; set; }

        private async Task ManualRefreshAsync(CancellationToken ct)
        {
            try
            {
                // IsRefreshing is set even when offline. The finally block always resets it on the
                // main thread, so the pull-to-refresh indicator is cleared on every exit.
                IsRefreshing = true;

                if (!HasInternetConnection)
                {
                    return;
                }

                await RefreshAsync(ct);
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() => { IsRefreshing = false; });
            }
        }

        #endregion

        #region Quick Access Control

        public AsyncCommand RouteQuickAccessControlCommand { get; set; }

        private bool CanRouteQuickAccessControl()
        {
            return !IsLoading && !FabIsBlocked;
        }

        private async Task RouteQuickAccessControlAsync(CancellationToken ct)
        {
            HapticFeedback.Perform(HapticFeedbackType.LongPress);
            // The current DeviceState is passed to the quick-access page. A null result runs no
            // command.
            var commandContainer = await _viewModelPresenter.OpenViewModelAsync<CommandContainer>
                (typeof(QuickAccessControlPageViewModel), ct, DeviceState);
            if (commandContainer != null)
            {
                var command = commandContainer.Command;
                var isLongClicked = commandContainer.IsLongClicked;

                await ExecuteCommandAsync(CommandViewModelExtensions.ToViewModel(command), isLongClicked, ct);
            }
        }
        #endregion

        #region SwitchToNextDevice

        public Xamarin.Forms.Command SwitchToNextDevice { get; set; }

        private bool CanSwitchToNextDevice()
        {
            return HasInternetConnection && !IsLoading && !NextDeviceIsBlocked;
        }

        private void OnSwitchToNextDevice()
        {
            if (!HasInternetConnection)
            {
                // ignored
                return;
            }

            // Both controls stay blocked until command caching for the newly selected device
            // finishes. Nothing in this method clears them.
            NextDeviceIsBlocked = true;
            FabIsBlocked = true;
            _activeDevice.SwitchToNextDevice();
        }

        #endregion

        #region GoToParameterState

        public AsyncCommand<ParameterState> GoToParameterStateCommand { get; set; }

        private bool CanGoToParameterState(ParameterState parameterState)
        {
            // Requires connectivity, the app's provider flag and a non-empty type on the
            // parameter.
            return HasInternetConnection && App.IsProviderMagicSystems && !string.IsNullOrEmpty(parameterState.MagicSystemsType);
        }

        private async Task GoToParameterStateAsync(
            ParameterState parameterState, CancellationToken ct)
        {
            await _viewModelPresenter.OpenViewModelAsync(typeof(StatsParameterPageViewModel), ct, parameterState);
        }

        #endregion

        #region BLE
        public AsyncCommand ConnectBleCommand { get; set; }

        private bool CanConnectBle()
        {
            return CanTryToConnectBle;
        }

        private async Task ConnectBleAsync(CancellationToken ct)
        {

            // While connected, the user is asked before disconnecting. Otherwise the BLE
            // connection page opens.
            if (HasBleConnection)
            {
                var confirmation = await _userInteraction.ShowConfirmationAsync(
                    $"Отключить взаимодействие с устройством по BLE?",
                    "Подключение по BLE",
                    "Отключиться",
                    "Отмена");
                if (confirmation)
                {
                    await _starlineBleProvider.DisconnectAsync();
                }
            }
            else
            {
                await _router.RouteAsync(Routes.ConnectBle(), ct);
            }
        }
        #endregion

        #region Tooltip

        private async Task DoTooltipControl(CancellationToken ct)
        {
            if (_activeDevice?.DeviceId == null)
            {
                return;
            }

            // Waits one second before routing to the tooltip page. The tooltip is marked shown
            // only when that page returns true, otherwise NeedToShowTooltip decides again on a
            // later poll. ConfigureAwait(false) lets the continuations resume off the UI thread.
            var isNeedtoShowTooltip = _tooltipControlService.NeedToShowTooltip(typeof(StatePageViewModel));

            if (isNeedtoShowTooltip)
            {
                await Task.Delay(1000, ct).ConfigureAwait(false);
                if (await _router.RouteAsync<bool>(Routes.TooltipStatePage(), ct).ConfigureAwait(false))
                {
                    _tooltipControlService.TooltipHasShown(typeof(StatePageViewModel));
                }
            }
        }

        private async Task ShowUpdatePage( CancellationToken ct)
        {
            // Waits one second, then opens the update page only on the first launch of this app
            // version, as tracked by Xamarin.Essentials VersionTracking.
            await Task.Delay(1000, ct).ConfigureAwait(false);

            if(VersionTracking.IsFirstLaunchForCurrentVersion)
                await _router.RouteAsync<bool>(Routes.UpdatePage(), ct).ConfigureAwait(false);
        }

        #endregion

        #region CommandControl

        private async Task ExecuteCommandAsync(CommandViewModel command,
            bool isLongClicked, CancellationToken ct)
        {
            try
            {
                // FabIsBlocked acts as a re-entry guard, so a second call during a run returns at
                // once. The finally block clears it on every exit path, including the BLE and
                // offline returns.
                if (FabIsBlocked)
                {
                    return;
                }

                FabIsBlocked = true;

                _log.Debug($"ExecuteAsync: Started.");

                // With BLE connected, a command that maps to a BLE command runs only over BLE, and
                // a failed BLE run returns without falling back. Commands that map to
                // USER_CMD_NONE go on to the transport selector.
                if (App.IsProviderStarline && HasBleConnection)
                {
                    var bleCommand = _commandProvider.GetStarlineBleCommand(command.TemplateId);
                    if (bleCommand != CommandsEnum.USER_CMD_NONE)
                    {
                        var bleExecute = await _starlineBleCommandExecutor.ExecuteAsync(bleCommand);
                        if (!bleExecute)
                        {
                            return;
                        }

                        _toastPresenter.ShowToast($"Команда выполнена по BLE");
                        _applicationWidgetService.UpdateWidget();
                        return;
                    }
                }

                // Online selection also takes the long-click flag, while offline selection gets
                // only the command.
                var transport = HasInternetConnection
                    ? _commandTransportSelector.SelectTransport(command, isLongClicked)
                    : _commandTransportSelector.SelectNoInternetTransport(command);

                // Offline with no usable transport shows a warning instead of sending anything.
                if (!HasInternetConnection && transport == CommandTransport.None)
                {
                    await ExecuteCommandWarning();
                    _log.Debug($"ExecuteAsync: No transport in offline mode.");
                    return;
                }

                Vibration.Vibrate();

                // A successful SMS run only switches the timer to Often mode, with no toast and no
                // widget update.
                if (transport == CommandTransport.SMS)
                {
                    if (await _commandExecutor.ExecuteAsync(command, transport, ct) && _timer != null)
                    {
                        _timer.Mode = ShouldRefreshStateTimerMode.Often;
                    }

                    return;
                }

                // For other transports, success switches polling to Often, and RefreshAsync
                // switches it back to normal after the next changed state. Only the Internet
                // transport shows the sent toast and updates the widget.
                if (await _commandExecutor.ExecuteAsync(command, transport, ct))
                {
                    if (_timer != null)
                    {
                        _timer.Mode = ShouldRefreshStateTimerMode.Often;
                    }

                    if (transport == CommandTransport.Internet)
                    {
                        _toastPresenter.ShowToast(Resources.Strings.CommandSentMessage);
                        _applicationWidgetService.UpdateWidget();
                    }
                }
            }
            finally
            {
                FabIsBlocked = false;
                _log.Debug($"ExecuteAsync: Finsihed.");
            }
        }

        private async Task ExecuteCommandWarning()
        {
            await _userInteraction.ShowAlertAsync(
                "Нет возможности выполнить команду без Интернет-соединения",
                Resources.Strings.WarningTitle,
                @"OK");
        }
        #endregion
    }
}
