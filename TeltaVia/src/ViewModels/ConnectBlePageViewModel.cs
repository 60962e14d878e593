/*
 * Drives a page that connects to the active device over BLE and reports through ResultSource
 * whether the connection succeeded. Connecting starts as soon as the page is initialized and can
 * be retried with ConnectBleCommand. Each attempt first checks that Bluetooth is available and
 * that a serial number exists, then waits on the provider's connect call together with a
 * ten-second delay. The provider's connected-state event cancels that delay through the shared
 * _cts, which is how success is detected; otherwise the error is shown in ErrorMessage and the
 * page stays open. Cancelling disconnects and completes the result with false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Services.Bluetooth;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms.Internals;

namespace TeltaVia.ViewModels
{
    public class ConnectBlePageViewModel : PageViewModel, IResultPageViewModel<bool>
    {
        private readonly IStarlineBleProvider _starlineBleProvider;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IActiveDevice _activeDevice;
        private bool _isConnecting;
        /// <summary>
        /// Upper bound in milliseconds (10000 = 10 s) for waiting on the connected-state event
        /// before the attempt is reported as failed.
        /// </summary>
        private int _connectionTimeoutInMilliseconds = 10000;
        private string _errorMessage;
        private bool _hasErrors;
        /// <summary>
        /// Replaced on each connection attempt and cancelled by the connected-state handler; that
        /// cancellation is what ends the waiting delay early.
        /// </summary>
        private CancellationTokenSource _cts;

        public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

        public ConnectBlePageViewModel(IStarlineBleProvider starlineBleProvider,
            IViewModelPresenter viewModelPresenter, IActiveDevice activeDevice)
        {
            _starlineBleProvider = starlineBleProvider;
            _viewModelPresenter = viewModelPresenter;
            _activeDevice = activeDevice;

            CancelCommand = new AsyncCommand(CancelAsync, CanCancel);
            ConnectBleCommand = new AsyncCommand(ConnectBleAsync, CanConnectBle);

            // Removing before adding keeps this handler attached only once for this instance.
            _starlineBleProvider.OnDeviceConnectedStateChanged -= StarlineBleProviderOnOnDeviceConnectedStateChanged;
            _starlineBleProvider.OnDeviceConnectedStateChanged += StarlineBleProviderOnOnDeviceConnectedStateChanged;
        }

        private async Task DoAsyncResult(bool result)
        {
            ResultSource.SetResult(result);
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        public override async Task InitializeAsync(CancellationToken ct)
        {
            await ConnectBleAsync(ct);
        }

        public bool IsConnecting
        {
            get => _isConnecting;
            set
            {
                _isConnecting = value;
                OnPropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged();
            }
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set
            {
                _hasErrors = value;
                OnPropertyChanged();
            }
        }

        #region Команды

        public AsyncCommand CancelCommand { get; set; }

        private bool CanCancel() => true;

        private async Task CancelAsync(CancellationToken ct)
        {
            await _starlineBleProvider.DisconnectAsync();
            // The provider is disconnected before the page closes with a false result.
            await DoAsyncResult(false);
        }
        public AsyncCommand ConnectBleCommand { get; set; }

        private bool CanConnectBle() => !IsConnecting;

        private async Task ConnectBleAsync(CancellationToken ct)
        {
            IsConnecting = true;
            HasErrors = false;
            ErrorMessage = null;

            // Every early exit resets IsConnecting, so the connect command is usable again after a
            // failed precondition.
            if (_starlineBleProvider == null)
            {
                IsConnecting = false; 
                return;
            }
            if (!CheckForBle())
            {
                IsConnecting = false;
                return;
            }
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            try
            {
                // WhenAll waits for both tasks, so even after ConnectAsync finishes the wait lasts
                // until the delay either runs out (failure, handled after the try) or is cancelled
                // by the connected-state event (success, handled by the TaskCanceledException
                // branch).
                await Task.WhenAll(
                    _starlineBleProvider.ConnectAsync(_activeDevice?.Device?.SerialNumber),
                    Task.Delay(_connectionTimeoutInMilliseconds, token)
                );
            }
            catch (ApplicationException applicationException)
            {
                // A fault from ConnectAsync takes precedence over the delay's cancellation in
                // WhenAll, so a failed connect lands in the exception branches even if the event
                // also fired.
                HasErrors = true;
                ErrorMessage = applicationException.Message;
                return;
            }
            catch (TaskCanceledException)
            {
                // Cancellation of the delay means the connected-state event fired, so the attempt
                // counts as successful and the page closes with true; the finally block still
                // resets IsConnecting afterwards.
                HasErrors = false;
                ErrorMessage = null;
                await DoAsyncResult(true);
                return;
            }
            catch (Exception generalException)
            {
                HasErrors = true;
                ErrorMessage = generalException.Message;
                return;
            }
            finally
            {
                // Runs on every exit from the try, including the returns in the catch blocks.
                IsConnecting = false;
            }

            // Reached only when both tasks completed normally, meaning the full delay elapsed
            // without a connected-state event.
            HasErrors = true;
            ErrorMessage = "Не удалось подключиться к устройству по BLE.\nПроверьте подключение к устройству в настройках телефона";

            await Task.CompletedTask;
        }

        private void StarlineBleProviderOnOnDeviceConnectedStateChanged(object sender, bool e)
        {
            // The bool argument is not inspected, so any connected-state change ends the pending
            // wait; the null check covers events that arrive before the first attempt creates
            // _cts.
            _cts?.Cancel();
        }

        #endregion

        /// <summary>
        /// Sets HasErrors and ErrorMessage itself for each failed check, so callers only need the
        /// returned flag.
        /// </summary>
        private bool CheckForBle()
        {
            if (!_starlineBleProvider.IsAvailable)
            {
                HasErrors = true;
                ErrorMessage = "Bluetooth не включен в настройках телефона";
                return false;
            }

            if (string.IsNullOrWhiteSpace(_activeDevice?.Device?.SerialNumber))
            {
                HasErrors = true;
                ErrorMessage = "Серийный номер устройства не передан";
                return false;
            }
            return true;
        }

    }
}
