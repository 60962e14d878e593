/*
 * Collects the extra input the server asks for before a device password change, either a captcha
 * picture code or an SMS code, and then sends the change request. The caller passes a
 * UserRequiredAction to InitializeAsync, which decides which input to show. OkAsync checks that
 * the shown input is filled, calls ChangePassword, returns to the root and completes ResultSource
 * with true. CancelAsync cancels ResultSource and closes the page. IsLoading is shared state: both
 * commands are enabled only while it is false, and its setter refreshes them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using static TeltaVia.Api.Methods.ChangeDevicePasswordMethod;
using TeltaVia.Api.Shared.User;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Resources;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.State  
{
    public class HandleUserActionPageViewModel : BasePageViewModel, IResultPageViewModel<bool>
    {
        private readonly IToastPresenter _toastPresenter;
        private readonly IActiveDevice _activeDevice;
        private readonly IObservableObjectProvider _observableObjectProvider;
        private readonly IViewModelPresenter _viewModelPresenter;

        /// <summary>
        /// Awaited by whoever opened this page. It is completed with true after a successful change
        /// or canceled by Cancel; a failed change leaves it pending so the user can try again.
        /// </summary>
        public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

        public HandleUserActionPageViewModel(
            IToastPresenter toastPresenter,
            IActiveDevice activeDevice, IObservableObjectProvider observableObjectProvider,
            IViewModelPresenter viewModelPresenter)
        {
            _toastPresenter = toastPresenter;
            _activeDevice = activeDevice;
            _observableObjectProvider = observableObjectProvider;
            _viewModelPresenter = viewModelPresenter;
            // The commands must be created before IsLoading is first assigned, because its setter
            // calls ChangeCanExecute on both of them.
            OkCommand = new AsyncCommand(OkAsync, CanOk);
            CancelCommand = new AsyncCommand(CancelAsync, CanCancel);
        }

        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            await base.InitializeAsync(ct, parameters);

            // Both inputs start hidden, so an absent or None action shows neither field and Ok
            // sends the request with only the password.
            IsCapchaRequired = false;
            IsCodeRequired = false;
            IsLoading = true;

            // Only the first parameter is read; any other type in that position is treated as no
            // action.
            var userAction = parameters.Any() ? parameters[0] as UserRequiredAction : null;

            if (userAction != null)
            {
                // Parsing ignores case, and a type string that matches no member throws
                // ApplicationException carrying the server's message. A numeric string such as
                // "42" parses even when it names no member and then falls to the default branch.
                var hasActionType = Enum.TryParse(userAction.Type, true, out UserRequiredAction.UserActionTypeEnum result);

                if (!hasActionType)
                {
                    throw new ApplicationException(userAction.Message);
                }

                switch (result)
                {
                    case UserRequiredAction.UserActionTypeEnum.None:
                        break;

                    case UserRequiredAction.UserActionTypeEnum.ChangePassword:
                        // нужно поменять пароль для доступа к данному устройству
                        break;
                        
                    case UserRequiredAction.UserActionTypeEnum.EnterCapcha:
                        _toastPresenter.ShowToast(userAction.Message);

                        // The random query value makes the captcha URI differ on each load, for
                        // example ending in ?rnd=123456.
                        int rnd = new Random().Next();
                        CapchaUri = userAction.CapchaUri + $"?rnd={rnd}";
                        // The captcha id is kept privately and sent back with the typed code in
                        // the change request.
                        _capchaId = userAction.CapchaId;
                        IsCapchaRequired = true;
                        break;
                            
                    case UserRequiredAction.UserActionTypeEnum.EnterSms:
                        _toastPresenter.ShowToast(userAction.Message);

                        IsCodeRequired = true;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            IsLoading = false;
        }

        /// <summary>
        /// Вернуть команду "Ok"
        /// </summary>
        public AsyncCommand OkCommand { get; set; }

        /// <summary>
        /// Вернуть команду "Cancel"
        /// </summary>
        public AsyncCommand CancelCommand { get; set; }

        /// <summary>
        /// Cancel is blocked while a request or initialization runs, so ResultSource cannot be
        /// canceled while a change is still in progress.
        /// </summary>
        private bool CanCancel()
        {
            return !IsLoading;
        }

        private async Task CancelAsync(CancellationToken ct)
        {
            ResultSource.SetCanceled();
            await _viewModelPresenter.CloseViewModelAsync(GetType(), true);
        }

        private bool CanOk()
        {
            return !IsLoading;
        }

        private async Task OkAsync(CancellationToken ct)
        {
            try
            {
                _log.Trace("SaveObjectAsync: Started.");
                IsLoading = true;

                // These early returns still pass through finally, so IsLoading is reset and the
                // toast is their only effect.
                if (IsCapchaRequired && string.IsNullOrEmpty(CapchaCode))
                {
                    _toastPresenter.ShowToast(Strings.CapchaRequiredMessage);
                    return;
                }

                if (IsCodeRequired && string.IsNullOrEmpty(SMSCode))
                {
                    _toastPresenter.ShowToast("Введите код из смс");
                    return;
                }

                // The captcha and SMS fields are sent as they stand, which is null when that input
                // was never requested.
                var request = new Request
                {
                    IsLocal = true,
                    OldPassword = Password,
                    Password = Password,
                    ProviderAccountId = _activeDevice.ProviderAccountId,
                    CapchaCode = CapchaCode,
                    CapchaId = _capchaId,
                    SmsCode = SMSCode
                };

                await _observableObjectProvider.ChangePassword(request, ct);

                // On success the page stack returns to the root before this page is closed. The
                // result is completed only after a 50 ms pause; if the token is canceled,
                // Task.Delay throws, the catch handles it and the result stays unset.
                await _viewModelPresenter.NavigateToRootAsync();
                await _viewModelPresenter.CloseViewModelAsync(GetType(), false);

                await Task.Delay(50, ct);
                ResultSource.SetResult(true);

                _log.Debug("SaveObjectAsync: Finished.");
            }
            catch (Exception ex)
            {
                // Any failure, including one from ChangePassword, hides both inputs and clears the
                // typed codes and the captcha id. A retry therefore sends only the password unless
                // the page is initialized again.
                IsCapchaRequired = false;
                CapchaCode = null;
                CapchaUri = null;
                _capchaId = null;

                IsCodeRequired = false;
                _smsCode = null;

                _log.Error("SaveObjectAsync: Failed, " + ex.Message + ".");
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        #region Old password

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password
        {
            get => _password;
            set { _password = value; OnPropertyChanged(); }
        }

        #endregion

        /// <summary>
        /// Капча. Код
        /// </summary>
        public string CapchaCode
        {
            get => _capchaCode;
            set { _capchaCode = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Выполняется ли работа
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(); OkCommand.ChangeCanExecute(); CancelCommand.ChangeCanExecute();}
        }

        /// <summary>
        /// Капча. Нужно ввести код?
        /// </summary>
        public bool IsCapchaRequired
        {
            get => _isCapchaRequired;
            set { _isCapchaRequired = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Капча. URI картинки
        /// </summary>
        public string CapchaUri
        {
            get => _capchaUri;
            set { _capchaUri = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Код. Нужно ввести код?
        /// </summary>
        public bool IsCodeRequired
        {
            get => _isCodeRequired;
            set { _isCodeRequired = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Код из СМС
        /// </summary>
        public string SMSCode
        {
            get => _smsCode;
            set { _smsCode = value; OnPropertyChanged(); }
        }

        #region Confirmation code

        private bool _isLoading;
        private string _password;
        private string _capchaCode;
        private bool _isCapchaRequired;
        private string _capchaUri;
        private bool _isCodeRequired;
        private string _smsCode;
        private string _capchaId;

        #endregion
    }
}
