/*
 * Runs the quick-login screen: in authentication mode the user unlocks with a four-digit PIN or
 * device biometrics, and in registration mode the user creates a PIN. Digit taps accumulate in
 * PinValues. Once four are held, StateTransitions advances the AltAuthStates machine,
 * GetStateDescription turns the new state into prompt text, and Pin0 to Pin3 drive the filled
 * dots. Every success, whether by PIN, biometrics or the full login route, goes through
 * SuccessCloseAsync, which broadcasts a completion message, completes ResultSource with true and
 * closes the view model. AsyncResultSource wraps a TaskCompletionSource so callers can await the
 * screen's outcome.
 */
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Extensions;
using TeltaVia.Messages;
using TeltaVia.Models;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Logging;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.User;
using TeltaVia.ViewModels.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using TeltaVia.Services.Navigation.Router;
using System.Collections.Generic;
using System;

namespace TeltaVia.ViewModels
{
    public class AltAuthPageViewModel : BasePageViewModel, IResultPageViewModel<bool>
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly ICurrentUser _currentUser;
        private readonly IRouter _router;
        private readonly IMessagingCenter _messagingCenter;

        /// <summary>
        /// Completed with true by SuccessCloseAsync. Nothing in this class sets false or cancels
        /// it.
        /// </summary>
        public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

        public AltAuthPresentationType AltAuthPresentationType { get; }

        bool _isFingerprintAvailable;
        public bool IsFingerprintAvailable { get => _isFingerprintAvailable; set { _isFingerprintAvailable = value; OnPropertyChanged(nameof(IsFingerprintAvailable)); } }

        bool _isFaceAvailable;
        public bool IsFaceAvailable { get => _isFaceAvailable; set { _isFaceAvailable = value; OnPropertyChanged(nameof(IsFaceAvailable)); } }

        /// <summary>
        /// True when either a fingerprint or a face sensor was detected. It gates
        /// CheckFingerprintCommand and the automatic prompt in InitializeAsync.
        /// </summary>
        private bool IsBiometricAvailable { get; set; }

        /// <summary>
        /// Digits entered so far, at most four characters; null or empty means none.
        /// </summary>
        private string PinValues { get; set; }
        bool _pin0;
        public bool Pin0 { get => _pin0; set { _pin0 = value; OnPropertyChanged(nameof(Pin0)); } }

        bool _pin1;
        public bool Pin1 { get => _pin1; set { _pin1 = value; OnPropertyChanged(nameof(Pin1)); } }

        bool _pin2;
        public bool Pin2 { get => _pin2; set { _pin2 = value; OnPropertyChanged(nameof(Pin2)); } }

        bool _pin3;
        public bool Pin3 { get => _pin3; set { _pin3 = value; OnPropertyChanged(nameof(Pin3)); } }

        bool _isLoading;
        public bool IsLoading { get => _isLoading; set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }

        bool _hasErrors;
        public bool HasErrors { get => _hasErrors; set { _hasErrors = value; OnPropertyChanged(nameof(HasErrors)); } }

        string _altAuthMessage;
        public string AltAuthMessage { get => _altAuthMessage; set { _altAuthMessage = value; OnPropertyChanged(nameof(AltAuthMessage)); } }

        /// <summary>
        /// Remains None until InitializeAsync calls SetInitialState; afterwards TapPin and ErasePin
        /// move it.
        /// </summary>
        AltAuthStates _currentAltAuthState = AltAuthStates.None;

        public AltAuthPageViewModel(
            IViewModelPresenter viewModelPresenter,
            ICurrentUser currentUser,
            IRouter router,
            IMessagingCenter messagingCenter,
            string type)
        {
            _viewModelPresenter = viewModelPresenter;
            _currentUser = currentUser;
            _router = router;
            _messagingCenter = messagingCenter;

            // Only an exact, case-sensitive "Registration" selects registration. Null, empty,
            // "Authentication" or any other text all fall back to authentication.
            if (string.IsNullOrEmpty(type))
            {
                AltAuthPresentationType = AltAuthPresentationType.Authentication;
            }
            else if (type.Equals("Authentication"))
            {
                AltAuthPresentationType = AltAuthPresentationType.Authentication;
            }
            else if (type.Equals("Registration"))
            {
                AltAuthPresentationType = AltAuthPresentationType.Registration;
            }
            else
            {
                AltAuthPresentationType = AltAuthPresentationType.Authentication;
            }

            TapPinCommand = new AsyncCommand<string>(TapPin, CanTapPin);
            ErasePinCommand = new AsyncCommand(ErasePin, CanErasePin);
            GoToLoginPageCommand = new AsyncCommand(GoToLoginPageAsync, CanGoToLoginPage);
            CheckFingerprintCommand = new AsyncCommand(CheckFingerprintAsync, CanCheckFingerprint);
        }

        /// <summary>
        /// Marks App.IsAuthenticating and waits 200 ms. It then sets the starting state and prompt
        /// before probing biometrics. The delay sits outside the try, so cancelling ct during it
        /// ends initialization with an exception, while failures in the biometric calls are only
        /// logged.
        /// </summary>
        public override async Task InitializeAsync(CancellationToken ct)
        {
            await base.InitializeAsync(ct);

            App.IsAuthenticating = true;

            await Task.Delay(200, ct);

            SetInitialState();
            AltAuthMessage = GetStateDescription(_currentAltAuthState);

            try
            {
                var availability = await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                _log.Info(this, $"availability: {availability}");

                // The availability status is only logged; the flags below depend on the
                // authentication type alone.
                var status = await CrossFingerprint.Current.GetAvailabilityAsync(true);
                _log.Info(this, $"status: {status}");

                IsFingerprintAvailable = availability == AuthenticationType.Fingerprint;
                _log.Info(this, $"{nameof(IsFingerprintAvailable)}: {IsFingerprintAvailable}");

                IsFaceAvailable = availability == AuthenticationType.Face;
                _log.Info(this, $"{nameof(IsFaceAvailable)}: {IsFaceAvailable}");

                IsBiometricAvailable = IsFingerprintAvailable || IsFaceAvailable;
                _log.Info(this, $"{nameof(IsBiometricAvailable)}: {IsBiometricAvailable}");

                // Both can-execute results depend on the flags just set (login also depends on
                // connectivity), so they are re-evaluated here.
                CheckFingerprintCommand.ChangeCanExecute();
                GoToLoginPageCommand.ChangeCanExecute();

                // Registration never opens the biometric prompt automatically; the user must
                // create a PIN.
                if (AltAuthPresentationType != AltAuthPresentationType.Authentication)
                {
                    return;
                }

                // In authentication mode the prompt opens without a tap. A failed or dismissed
                // prompt leaves the PIN pad as the way in.
                if (IsBiometricAvailable)
                {
                    var authRequestConfig = new AuthenticationRequestConfiguration("title", "Приложите палец для входа в приложение") { AllowAlternativeAuthentication = false };

                    var authResult = await CrossFingerprint.Current.AuthenticateAsync(authRequestConfig, ct);
                    _log.Info(this, $"Authenticate status: {authResult.Status}");
                    _log.Info(this, $"Authenticate result: {authResult.Authenticated}");

                    if (authResult.Authenticated)
                    {
                        await SuccessCloseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(this, ex);
            }

        }

        /// <summary>
        /// Login needs internet, so every connectivity change re-queries CanGoToLoginPage.
        /// </summary>
        public override void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            base.OnConnectivityChanged(sender, e);

            GoToLoginPageCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Runs in this order: send the completion message, complete ResultSource, record an
        /// analytics event, then close with true. ResultSource uses TrySetResult, so a repeated
        /// call cannot change the result.
        /// </summary>
        private async Task SuccessCloseAsync()
        {
            _messagingCenter.Send(this, "AltAuthCompletedMessage", new AltAuthCompletedMessage());

            ResultSource.SetResult(true);

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Success alt login", new Dictionary<string, string> {
                {"Date Event", $"{DateTime.Now}"},
                {"Device Model", DeviceInfo.Model ?? ""},
                {"Device Version OS", $"{DeviceInfo.Version}"}
            });

            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        #region PIN code

        public AsyncCommand<string> TapPinCommand { get; set; }
        /// <summary>
        /// Allows a tap while an error is shown, because that tap clears it, or while fewer than
        /// four digits are held. With four digits held and no error, for example after Success, the
        /// pad is disabled.
        /// </summary>
        private bool CanTapPin(string pinValue)
        {
            if (HasErrors)
            {
                return true;
            }

            if (string.IsNullOrEmpty(PinValues))
            {
                return true;
            }

            return PinValues.Length < 4;
        }
        /// <summary>
        /// If an error is shown, the tap first clears the held digits and the error, sends a
        /// registration mismatch back to RegHello and restores the prompt. It then counts as the
        /// first digit of a new entry. When the fourth digit arrives the state machine runs; for
        /// example taps 1, 2, 3, 4 give "1234" and trigger a check.
        /// </summary>
        public async Task TapPin(string pinValue, CancellationToken ct)
        {
            Vibration.Vibrate(50);

            if (HasErrors)
            {
                HasErrors = false;
                PinValues = null;
                UpdateUi();

                await Task.Delay(50, ct);

                if (_currentAltAuthState == AltAuthStates.RegError)
                {
                    _currentAltAuthState = AltAuthStates.RegHello;
                }

                AltAuthMessage = GetStateDescription(_currentAltAuthState);
            }

            if (string.IsNullOrEmpty(PinValues))
            {
                PinValues = pinValue;
            }
            else
            {
                // Keeps PinValues at no more than four characters even if a tap arrives past the
                // limit.
                if (PinValues.Length < 4)
                {
                    PinValues += pinValue;
                }
            }

            UpdateUi();

            // With fewer than four digits only the dots change.
            if (PinValues.Length != 4)
            {
                return;
            }

            _currentAltAuthState = await StateTransitions(_currentAltAuthState, PinValues);
            AltAuthMessage = GetStateDescription(_currentAltAuthState);

            // StateTransitions may clear PinValues (after RegHello) or set HasErrors, so the
            // commands and dots are refreshed again.
            UpdateUi();

            if (_currentAltAuthState == AltAuthStates.Success)
            {
                await SuccessCloseAsync();
            }

            // Reached after five wrong entries in a row. A true result from the login route is
            // treated as success.
            if (_currentAltAuthState == AltAuthStates.Fail)
            {
                if (await _router.RouteAsync<bool>(Routes.Login(), ct))
                {
                    await Task.Delay(50, ct);

                    await SuccessCloseAsync();
                }
            }
        }

        public AsyncCommand ErasePinCommand { get; set; }
        private bool CanErasePin()
        {
            if (HasErrors)
            {
                return true;
            }

            return (!string.IsNullOrEmpty(PinValues));
        }
        /// <summary>
        /// With an error shown, clears the whole entry as TapPin does, so the removal step below
        /// finds no digits. Otherwise it drops the last digit, for example "123" becomes "12".
        /// </summary>
        public async Task ErasePin(CancellationToken ct)
        {
            Vibration.Vibrate(50);

            if (HasErrors)
            {
                HasErrors = false;
                PinValues = null;
                UpdateUi();

                await Task.Delay(50, ct);

                if (_currentAltAuthState == AltAuthStates.RegError)
                {
                    _currentAltAuthState = AltAuthStates.RegHello;
                }

                AltAuthMessage = GetStateDescription(_currentAltAuthState);
            }

            if (!string.IsNullOrEmpty(PinValues))
            {
                PinValues = PinValues.Substring(0, PinValues.Length - 1);
            }

            UpdateUi();
        }

        private void UpdateUi()
        {
            TapPinCommand.ChangeCanExecute();
            ErasePinCommand.ChangeCanExecute();
            UpdatePins(PinValues);
        }

        /// <summary>
        /// Lights one dot per held digit: length 2 turns on Pin0 and Pin1 and leaves Pin2 and Pin3
        /// off.
        /// </summary>
        private void UpdatePins(string pinValues)
        {
            if (string.IsNullOrEmpty(pinValues))
            {
                Pin0 = false;
                Pin1 = false;
                Pin2 = false;
                Pin3 = false;
                return;
            }

            Pin0 = pinValues.Length >= 1 ? true : false;
            Pin1 = pinValues.Length >= 2 ? true : false;
            Pin2 = pinValues.Length >= 3 ? true : false;
            Pin3 = pinValues.Length >= 4 ? true : false;
        }

        #endregion

        public AsyncCommand GoToLoginPageCommand { get; }
        private bool CanGoToLoginPage() => HasInternetConnection;
        /// <summary>
        /// A false result from the login route leaves this screen open.
        /// </summary>
        private async Task GoToLoginPageAsync(CancellationToken ct)
        {
            if (await _router.RouteAsync<bool>(Routes.Login(), ct))
            {
                await Task.Delay(50, ct);

                await SuccessCloseAsync();
            }
        }

        public AsyncCommand CheckFingerprintCommand { get; }
        /// <summary>
        /// Biometrics are never offered in registration mode. In authentication mode they are
        /// offered only when a fingerprint or face sensor was detected.
        /// </summary>
        private bool CanCheckFingerprint()
        {
            if (AltAuthPresentationType == AltAuthPresentationType.Registration)
            {
                return false;
            }

            return IsBiometricAvailable;
        }
        /// <summary>
        /// Manual retry of the biometric prompt, with wording chosen for face or fingerprint.
        /// Unlike InitializeAsync, exceptions from the plugin are not caught here.
        /// </summary>
        private async Task CheckFingerprintAsync(CancellationToken ct)
        {
            _log.Debug(this, "");
            _log.Info(this, $"{nameof(IsBiometricAvailable)}: {IsBiometricAvailable}");

            if (!IsBiometricAvailable)
            {
                return;
            }

            var reason = IsFaceAvailable ? "Используйте Face ID для входа в приложение" : "Приложите палец для входа в приложение";
            _log.Info(this, $"reason: {reason}");

            var authRequestConfig = new AuthenticationRequestConfiguration("title", reason) { AllowAlternativeAuthentication = false };

            var authResult = await CrossFingerprint.Current.AuthenticateAsync(authRequestConfig, ct);
            _log.Info(this, $"Authenticate status: {authResult.Status}");
            _log.Info(this, $"Authenticate result: {authResult.Authenticated}");

            if (authResult.Authenticated)
            {
                await SuccessCloseAsync();
            }
        }

        private void SetInitialState()
        {
            if (AltAuthPresentationType == AltAuthPresentationType.Authentication)
            {
                _currentAltAuthState = AltAuthStates.AuthHello;
            }
            else // AltAuthPresentationType == AltAuthPresentationType.Registration
            {
                _currentAltAuthState = AltAuthStates.RegHello;
            }
        }

        /// <summary>
        /// Maps the current state and a complete four-digit entry to the next state. In
        /// registration, the first entry is stored and cleared, moving to RegConfirm. A matching
        /// second entry saves the PIN and gives Success; a mismatch sets HasErrors and gives
        /// RegError. In authentication, each wrong PIN steps from AuthHello to AuthAttempt4, 3, 2,
        /// 1 and then Fail, so the fifth consecutive miss fails, while a correct PIN at any step
        /// gives Success. Any other state yields None.
        /// </summary>
        private async Task<AltAuthStates> StateTransitions(AltAuthStates state, string pin)
        {
            if (state == AltAuthStates.RegHello)
            {
                _registrationPin = new string(pin.ToCharArray());
                // Clearing here makes the confirmation entry start from an empty pad.
                PinValues = null;
                return AltAuthStates.RegConfirm;
            }

            if (state == AltAuthStates.RegConfirm)
            {
                if (pin.Equals(_registrationPin))
                {
                    // The PIN is persisted only after two identical entries.
                    await _currentUser.SetPinAsync(pin);

                    return AltAuthStates.Success;
                }
                else
                {
                    await Task.Delay(50);
                    HasErrors = true;
                    return AltAuthStates.RegError;
                }
            }

            if (state == AltAuthStates.RegError)
            {
                return AltAuthStates.RegHello;
            }

            if (state == AltAuthStates.AuthHello)
            {
                if (await CheckPin(pin))
                {
                    return AltAuthStates.Success;
                }
                else
                {
                    await Task.Delay(50);
                    HasErrors = true;
                    return AltAuthStates.AuthAttempt4;
                }
            }

            if (state == AltAuthStates.AuthAttempt4)
            {
                if (await CheckPin(pin))
                {
                    return AltAuthStates.Success;
                }
                else
                {
                    await Task.Delay(50);
                    HasErrors = true;
                    return AltAuthStates.AuthAttempt3;
                }
            }

            if (state == AltAuthStates.AuthAttempt3)
            {
                if (await CheckPin(pin))
                {
                    return AltAuthStates.Success;
                }
                else
                {
                    await Task.Delay(50);
                    HasErrors = true;
                    return AltAuthStates.AuthAttempt2;
                }
            }

            if (state == AltAuthStates.AuthAttempt2)
            {
                if (await CheckPin(pin))
                {
                    return AltAuthStates.Success;
                }
                else
                {
                    await Task.Delay(50);
                    HasErrors = true;
                    return AltAuthStates.AuthAttempt1;
                }
            }

            if (state == AltAuthStates.AuthAttempt1)
            {
                if (await CheckPin(pin))
                {
                    return AltAuthStates.Success;
                }
                else
                {
                    await Task.Delay(50);
                    HasErrors = true;
                    return AltAuthStates.Fail;
                }
            }

            return AltAuthStates.None;
        }

        /// <summary>
        /// Holds the first registration entry between RegHello and RegConfirm.
        /// </summary>
        string _registrationPin = null;

        /// <summary>
        /// Returns false for an empty entry or when no PIN is stored, so a PIN can never succeed
        /// before one has been registered. Otherwise it does a case-sensitive ordinal comparison
        /// with the stored value.
        /// </summary>
        private async Task<bool> CheckPin(string pin)
        {
            if (string.IsNullOrEmpty(pin))
            {
                return false;
            }

            var existingPin = await _currentUser.GetPinAsync();

            if (string.IsNullOrEmpty(existingPin))
            {
                return false;
            }

            return existingPin.Equals(pin);
        }

        /// <summary>
        /// The AuthHello text on Android also invites a fingerprint; on other platforms it asks
        /// only for the code. None, Fail and unknown values share the generic error text.
        /// </summary>
        private string GetStateDescription(AltAuthStates state)
        {
            switch (state)
            {
                case AltAuthStates.None: return "Ошибка";
                case AltAuthStates.AuthHello:
                    {
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            return "Введите код или приложите палец";
                        }
                        else
                        {
                            return "Введите проверочный код";
                        }
                    }
                case AltAuthStates.AuthAttempt4: return "Неправильный код. Попробуйте еще раз";
                case AltAuthStates.AuthAttempt3: return "Неправильный код. Осталось три попытки";
                case AltAuthStates.AuthAttempt2: return "Неправильный код. Осталось две попытки";
                case AltAuthStates.AuthAttempt1: return "Неправильный код. Осталась одна попытка";
                case AltAuthStates.RegHello: return "Придумайте код для быстрого входа";
                case AltAuthStates.RegConfirm: return "Подтвердите код";
                case AltAuthStates.RegError: return "Проверочные коды не совпадают";
                case AltAuthStates.Success: return "Успешно. Подождите";
                case AltAuthStates.Fail: return "Ошибка";
                default: return "Ошибка";
            }
        }
    }

    /// <summary>
    /// Single-use wrapper over TaskCompletionSource. Every path uses the Try variants, so the first
    /// SetResult or SetCanceled decides the outcome and later calls are ignored.
    /// </summary>
    public class AsyncResultSource<TResult>
    {
        private readonly System.Threading.Tasks.TaskCompletionSource<TResult> _tcs;

        public AsyncResultSource()
        {
            _tcs = new System.Threading.Tasks.TaskCompletionSource<TResult>();

            ReturnDefaultIfCancel = true;
        }

        public bool ReturnDefaultIfCancel { get; set; }

        public System.Threading.Tasks.Task<TResult> GetResultAsync()
        {
            return _tcs.Task;
        }

        public void SetResult(TResult result)
        {
            _tcs.TrySetResult(result);
        }

        /// <summary>
        /// With ReturnDefaultIfCancel true, the default, cancelling completes the task normally
        /// with default(TResult), such as false for bool, so awaiting callers see no exception.
        /// When it is false, the task is cancelled and awaiting it throws TaskCanceledException.
        /// </summary>
        public void SetCanceled()
        {
            if (ReturnDefaultIfCancel)
            {
                _tcs.TrySetResult(default(TResult));
            }
            else
            {
                _tcs.TrySetCanceled();
            }
        }
    }
}
