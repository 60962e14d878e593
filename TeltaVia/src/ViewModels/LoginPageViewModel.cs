/*
 * Drives a login screen: it takes a username and password, signs in through the user service and,
 * on success, reports true through ResultSource before asking the presenter to close the page.
 * Plain login, demo login and registration all finish in SuccessCloseAsync, which sets the result,
 * logs an analytics event and closes the page. Password login first sends the user to a
 * confirmation route when the current user's phone number is still unconfirmed after sign-in.
 * IsLoading, HasErrors and ErrorMessage are shared by the login paths to drive the UI, and
 * connectivity changes make the network-gated commands re-check whether they can run.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TeltaVia.Api.Extensions;
using TeltaVia.Commands;
using TeltaVia.Extensions;
using TeltaVia.Messages;
using TeltaVia.Models;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.Tooltip;
using TeltaVia.Services.User;
using TeltaVia.ViewModels.Common;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TeltaVia.ViewModels
{
    public class LoginPageViewModel
        : BasePageViewModel, IResultPageViewModel<bool>
    {
        private readonly IUserService _userService;
        private readonly IRouter _router;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly ICurrentUser _currentUser;
        private readonly ITooltipControlService _tooltipControlService;
        private string _username;
        private string _password;
        private bool _hasErrors;
        private string _errorMessage;
        private bool _isLoading;
        private bool _isTooltipVisible;

        /// <summary>
        /// The outcome this page hands back as an IResultPageViewModel&lt;bool&gt;; only
        /// SuccessCloseAsync sets it, and nothing in this class sets false.
        /// </summary>
        public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

        public LoginPageViewModel(
            IUserService userService,
            IRouter router,
            IViewModelPresenter viewModelPresenter,
            ICurrentUser currentUser,
            ITooltipControlService tooltipControlService,
            ShowUserAggrementCommand showUserAgreementCommand)
        {
            _userService = userService;
            _router = router;
            _viewModelPresenter = viewModelPresenter;
            _currentUser = currentUser;
            _tooltipControlService = tooltipControlService;
            ShowUserAgreementCommand = showUserAgreementCommand;

            // Demo login, registration and password restore are gated on HasInternetConnection;
            // plain login has no predicate, so blank input is instead filtered inside LoginAsync.
            LoginCommand = new AsyncCommand(LoginAsync);
            LoginAsDemoCommand = new AsyncCommand(LoginAsDemoAsync, CanLoginAsDemo);
            RouteToRegistrationCommand = new AsyncCommand(RouteToRegistrationAsync, CanRouteToRegistration);
            RestorePasswordCommand = new AsyncCommand(RestorePasswordAsync, CanRestorePassword);
            TooltipOkCommand = new Command(TooltipOk);
        }

        private async Task SuccessCloseAsync()
        {
            // The result is set before the analytics call and before the close request, so it is
            // recorded even if either of those later steps fails.
            ResultSource.SetResult(true);
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Success login",
                new System.Collections.Generic.Dictionary<string, string>()
                {
                    {"Date Event", $"{DateTime.Now}" },
                    {"Device Model", DeviceInfo.Model ?? "" },
                    {"Device Version OS", $"{DeviceInfo.Version}" }
                });
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        public override async Task InitializeAsync(
            System.Threading.CancellationToken ct)
        {
            Username = _currentUser.Username;
            // The username is always restored, but the saved password is loaded only when the
            // current user's remember flag is set.
            if (RememberPassword)
            {
                Password = await _currentUser.GetPasswordAsync();
            }
            IsTooltipVisible = _tooltipControlService.NeedToShowTooltip(typeof(LoginPageViewModel));
        }

        public override void OnConnectivityChanged(
            object sender, ConnectivityChangedEventArgs e)
        {
            base.OnConnectivityChanged(sender, e);

            // These three commands are the ones whose predicates read HasInternetConnection, so
            // they must re-query to enable or disable with the network.
            LoginAsDemoCommand.ChangeCanExecute();
            RouteToRegistrationCommand.ChangeCanExecute();
            RestorePasswordCommand.ChangeCanExecute();
        }
       
        public string Username
        {
            get => _username;
            set
            {
                // Returning early on an unchanged value avoids clearing HasErrors and raising
                // notifications when a binding writes back the same text.
                if (_username == value)
                {
                    return;
                }

                _username = value;
                OnPropertyChanged();

                // Editing either credential hides the previous error until the next attempt.
                HasErrors = false;
                LoginCommand.ChangeCanExecute();
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (_password == value)
                {
                    return;
                }

                _password = value;
                OnPropertyChanged();

                HasErrors = false;
                LoginCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// There is no backing field here, so this property reads and writes the remember flag on
        /// the current user object directly.
        /// </summary>
        public bool RememberPassword
        {
            get => _currentUser.RememberPassword;
            set
            {
                _currentUser.RememberPassword = value;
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

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged();
                // Login availability is re-queried whenever loading starts or ends.
                LoginCommand.ChangeCanExecute();
            }
        }

        public bool IsTooltipVisible
        {
            get => _isTooltipVisible;
            set
            {
                _isTooltipVisible = value;
                OnPropertyChanged();
            }
        }

        public AsyncCommand LoginCommand { get; }

        private async Task LoginAsync(System.Threading.CancellationToken ct)
        {
            // The username goes through ToApiPhoneNumber before sending, while the password is
            // passed exactly as typed.
            var username = Username.ToApiPhoneNumber();
            var password = Password;
            await LoginAsync(username, password, ct);
        }

        private async Task LoginAsync(
            string username, string password,
            System.Threading.CancellationToken ct)
        {
            // When the converted username or the password is blank, the method returns silently,
            // leaving the error state and IsLoading unchanged.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                return;
            }

            HasErrors = false;
            IsLoading = true;

            try
            {
                await _userService.LoginAsync(username, password, ct);

                // An unconfirmed phone number routes to confirmation with the same password, and
                // the page closes only if that route returns true; otherwise it stays open with no
                // error shown.
                if (_currentUser.IsPhoneNumberConfirmed)
                {
                    await SuccessCloseAsync();
                }
                else
                {
                    var loginResult = await _router.RouteAsync<bool>(
                        Routes.ConfirmRegistration(password), ct);
                    if (loginResult)
                    {
                        await SuccessCloseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from sign-in, routing or closing is shown by its message, and the
                // finally block always clears IsLoading.
                HasErrors = true;
                ErrorMessage = ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public AsyncCommand LoginAsDemoCommand { get; }

        private bool CanLoginAsDemo()
        {
            return HasInternetConnection;
        }

        /// <summary>
        /// Demo login needs no credentials and skips the phone-confirmation step, closing straight
        /// after the service call.
        /// </summary>
        private async Task LoginAsDemoAsync(System.Threading.CancellationToken ct)
        {
            HasErrors = false;
            IsLoading = true;

            try
            {
                await _userService.LoginDemoAsync(ct);
                await SuccessCloseAsync();
            }
            catch (Exception ex)
            {
                HasErrors = true;
                ErrorMessage = ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public AsyncCommand RouteToRegistrationCommand { get; }

        private bool CanRouteToRegistration()
        {
            return HasInternetConnection;
        }

        private async Task RouteToRegistrationAsync(System.Threading.CancellationToken ct)
        {
            // The registration route reports a bool, and only true closes this page; a token
            // cancelled during the 50 ms delay throws and skips the close.
            var registrationResult = await this._router.RouteAsync<bool>(Routes.Registration(), ct);
            if (registrationResult)
            {
                await Task.Delay(50, ct);
                await SuccessCloseAsync();
            }
        }

        public ICommand ShowUserAgreementCommand { get; }

        public Command TooltipOkCommand { get; }

        private void TooltipOk()
        {
            // The tooltip is marked as shown, then visibility is re-read from the service rather
            // than forced to false.
            _tooltipControlService.TooltipHasShown(typeof(LoginPageViewModel));
            IsTooltipVisible = _tooltipControlService.NeedToShowTooltip(typeof(LoginPageViewModel));
        }

        public AsyncCommand RestorePasswordCommand { get; }

        private bool CanRestorePassword()
        {
            return HasInternetConnection;
        }

        private async Task RestorePasswordAsync(
            System.Threading.CancellationToken ct)
        {
            // The restore route's result is discarded, so this page stays open whatever that flow
            // returns.
            await this._router.RouteAsync<bool>(Routes.RestorePassword(), ct);
        }
    }
}
