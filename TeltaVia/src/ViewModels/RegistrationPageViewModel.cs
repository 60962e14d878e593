/*
 * Drives a two-step sign-up page. RegisterCommand sends the name, phone and password to
 * IUserService and, on success, sets CanInputConfirmationCode so the page asks for a code.
 * ConfirmRegistrationCommand then sends that code and closes the page with a true result, while
 * LoginCommand closes it with false. Every setter goes through OnPropertyChanged, which checks
 * only the changed property against the nested validator for the current step and stores the
 * messages in _errors for INotifyDataErrorInfo. Failures thrown by the service go to ErrorMessage
 * and the public HasErrors flag, apart from those field errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using TeltaVia.Commands;
using TeltaVia.Extensions;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.User;
using TeltaVia.ViewModels.Common;


namespace TeltaVia.ViewModels
{
    public class RegistrationPageViewModel : BaseViewModel, INotifyDataErrorInfo, IResultPageViewModel<bool>
    {
        private readonly IUserService _userService;
        private readonly IViewModelPresenter _viewModelPresenter;
        /// <summary>
        /// First-step rules for name, phone and passwords; GetValidator returns this one while
        /// CanInputConfirmationCode is false.
        /// </summary>
        private readonly AbstractValidator<RegistrationPageViewModel> _registerValidator;
        /// <summary>
        /// Second-step rules, used once CanInputConfirmationCode is true.
        /// </summary>
        private readonly AbstractValidator<RegistrationPageViewModel> _confirmValidator;

        private string _fullName;
        private string _password;
        private string _passwordConfirmation;
        private string _phoneNumber;
        private bool _isLoading;
        private string _errorMessage;
        private bool _hasErrors;
        private bool _canInputConfirmationCode;
        private string _confirmationCode;
        /// <summary>
        /// Phone number captured when registration succeeds, so the confirmation call uses the
        /// number that was registered even if PhoneNumber is edited afterwards.
        /// </summary>
        private string _registeredPhoneNumber;
        /// <summary>
        /// Validation messages keyed by property name, with a list per property since several
        /// messages may share a name; read by GetErrors and the explicit
        /// INotifyDataErrorInfo.HasErrors.
        /// </summary>
        private Dictionary<string, List<string>> _errors;

        public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

        public RegistrationPageViewModel(
            IUserService userService,
            IViewModelPresenter viewModelPresenter,
            ShowUserAggrementCommand showUserAggrementCommand)
        {
            _userService = userService;
            _viewModelPresenter = viewModelPresenter;
            _registerValidator = new RegisterValidator();
            _confirmValidator = new ConfirmValidator();
            // Must exist before any property is set, because every setter ends in Validate, which
            // writes to this dictionary.
            _errors = new Dictionary<string, List<string>>();

            LoginCommand = new AsyncCommand(LoginAsync);

            RegisterCommand = new AsyncCommand(RegisterAsync);
            ConfirmRegistrationCommand = new AsyncCommand(ConfirmRegistrationAsync);
            ShowUserAgreementCommand = showUserAggrementCommand;
        }

        /// <summary>
        /// The result is set first, then the presenter closes this view model with true.
        /// </summary>
        private async Task SuccessCloseAsync()
        {
            ResultSource.SetResult(true);
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        /// <summary>
        /// Runs after every setter, so each change re-validates only the property that changed.
        /// Properties without rules, such as IsLoading, pass validation and still raise
        /// ErrorsChanged.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            Validate(GetValidator(), propertyName);
        }

        /// <summary>
        /// Picks the rule set by step: registration rules before the code is requested,
        /// confirmation rules after.
        /// </summary>
        private AbstractValidator<RegistrationPageViewModel> GetValidator()
        {
            if (!CanInputConfirmationCode)
            {
                return _registerValidator;
            }

            return _confirmValidator;
        }

        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                OnPropertyChanged();
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged();
            }
        }

        public string PasswordConfirmation
        {
            get => _passwordConfirmation;
            set
            {
                _passwordConfirmation = value;
                OnPropertyChanged();
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                _phoneNumber = value;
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

        /// <summary>
        /// Set for failures thrown by the user service and shown with ErrorMessage. This is
        /// separate from the explicit INotifyDataErrorInfo.HasErrors, which reports field
        /// validation errors.
        /// </summary>
        public bool HasErrors
        {
            get => _hasErrors;
            set
            {
                _hasErrors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing this flag also changes what GetValidator returns, so it decides which rules
        /// every later property change is checked against.
        /// </summary>
        public bool CanInputConfirmationCode
        {
            get => _canInputConfirmationCode;
            set
            {
                _canInputConfirmationCode = value;
                OnPropertyChanged();
            }
        }

        public string ConfirmationCode
        {
            get => _confirmationCode;
            set
            {
                _confirmationCode = value;
                OnPropertyChanged();
            }
        }

        public AsyncCommand LoginCommand { get; set; }

        /// <summary>
        /// Sets ResultSource to false before the 50 ms delay and the close. The delay honours ct,
        /// so cancelling it throws before the close is reached.
        /// </summary>
        private async Task LoginAsync(CancellationToken ct)
        {
            ResultSource.SetResult(false);
            await Task.Delay(50, ct);
            await _viewModelPresenter.CloseViewModelAsync(this, false);
        }

        public AsyncCommand RegisterCommand { get; set; }

        /// <summary>
        /// Clears the previous service error, registers, then records the phone number and enters
        /// the code step. If the service throws, CanInputConfirmationCode stays as it was and
        /// e.Message is shown instead. IsLoading is reset in finally whatever the outcome.
        /// </summary>
        private async Task RegisterAsync(CancellationToken ct)
        {
            try
            {
                IsLoading = true;
                HasErrors = false;
                await _userService.RegisterAsync(FullName, null, PhoneNumber, Password, ct);
                _registeredPhoneNumber = PhoneNumber;
                CanInputConfirmationCode = true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                HasErrors = true;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public AsyncCommand ConfirmRegistrationCommand { get; set; }

        /// <summary>
        /// Confirms with the current Password, the phone number saved at registration and the
        /// entered code. On success it leaves the code step before closing with true. If the
        /// service throws, the flag stays true, so the code can be entered again.
        /// </summary>
        private async Task ConfirmRegistrationAsync(CancellationToken ct)
        {
            try
            {
                IsLoading = true;
                HasErrors = false;
                await _userService.ConfirmRegistrationAsync(Password, _registeredPhoneNumber, ConfirmationCode, ct);
                CanInputConfirmationCode = false;
                await SuccessCloseAsync();
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                HasErrors = true;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public System.Windows.Input.ICommand ShowUserAgreementCommand { get; set; }

        #region INotifyDataErrorInfo implementation

        /// <summary>
        /// A null or empty name returns every message across all properties, flattened. An unknown
        /// name, or one whose list was cleared, yields an empty list rather than null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return _errors.SelectMany(err => err.Value).ToList();
            }

            if (_errors.ContainsKey(propertyName) && _errors[propertyName].Any())
            {
                return _errors[propertyName].ToList();
            }

            return new List<string>();
        }

        /// <summary>
        /// True while any property still holds at least one message; lists emptied by
        /// Validate(validator, name) count as no errors.
        /// </summary>
        bool INotifyDataErrorInfo.HasErrors => _errors.Any(propErrors => propErrors.Value.Any());

        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        protected void OnErrorsChanged(System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            ErrorsChanged?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Checks the whole object against the current step's rules. On failure the dictionary is
        /// replaced by the messages grouped by property, and ErrorsChanged is raised once with a
        /// null property name rather than once per property.
        /// </summary>
        public bool Validate()
        {
            var results = GetValidator().Validate(this);

            if (results.IsValid)
            {
                return true;
            }

            _errors = results.Errors
                .GroupBy(e => e.PropertyName)
                .ToDictionary(g => g.Key, g => g.Select(e => e.ErrorMessage).ToList());
            OnErrorsChanged(new System.ComponentModel.DataErrorsChangedEventArgs(null));
            return false;
        }

        /// <summary>
        /// Validates only propertyName. On failure its list is replaced with that property's
        /// messages; on success an existing list is emptied but its key is kept. ErrorsChanged is
        /// raised in both cases.
        /// </summary>
        public void Validate(AbstractValidator<RegistrationPageViewModel> validator, string propertyName)
        {
            var results = validator.Validate(this, options => { options.IncludeProperties(propertyName); });

            if (!results.IsValid)
            {
                _errors[propertyName] = results.Errors.Where(e => e.PropertyName == propertyName)
                    .Select(e => e.ErrorMessage)
                    .ToList();
            }
            else if (_errors.ContainsKey(propertyName))
            {
                _errors[propertyName].Clear();
            }

            OnErrorsChanged(new System.ComponentModel.DataErrorsChangedEventArgs(propertyName));
        }

        public class RegisterValidator : AbstractValidator<RegistrationPageViewModel>
        {
            public RegisterValidator()
            {
                CascadeMode = CascadeMode.Stop;
                RuleFor(p => p.FullName).NotEmpty().WithMessage(Strings.FullNameRequiredErrorMessage);
                RuleFor(p => p.PhoneNumber).NotEmpty().WithMessage(Strings.PhoneNumberRequiredErrorMessage);
                RuleFor(p => p.Password).NotEmpty().WithMessage(Strings.PasswordRequiredErrorMessage);
                RuleFor(p => p.Password).MinimumLength(6).WithMessage(Strings.PasswordInvalidLengthErrorMessage);
                // Needs at least one digit, at least one character in the A-z range, and six or
                // more characters from digits, letters and !@#$%^&*. For example, "abc12!"
                // matches, "abcdef" fails for lack of a digit, and "ab1" fails on length.
                RuleFor(p => p.Password)
                    .Matches("^(?=.*[0-9])(?=.*[A-z])[0-9a-zA-Z!@#$%^&*]{6,}$")
                    .WithMessage(Strings.PasswordInvalidErrorMessage);

                RuleFor(p => p.PasswordConfirmation)
                    .NotEmpty()
                    .WithMessage(Strings.PasswordConfirmationRequiredErrorMessage);

                // Compares against Password at validation time. Because per-property validation
                // includes only the changed property, this rule re-runs when PasswordConfirmation
                // is set or Validate() runs, not when Password changes.
                RuleFor(p => p.PasswordConfirmation)
                    .Equal(p => p.Password)
                    .WithMessage(Strings.PasswordConfirmationEqualPasswordErrorMessage);
            }
        }

        /// <summary>
        /// Second-step rules: only a non-empty ConfirmationCode is required.
        /// </summary>
        public class ConfirmValidator : AbstractValidator<RegistrationPageViewModel>
        {
            public ConfirmValidator()
            {
                CascadeMode = CascadeMode.Stop;
                RuleFor(p => p.ConfirmationCode)
                    .NotEmpty()
                    .WithMessage(Strings.ConfirmationCodeRequiredErrorMessage);
            }
        }
    }
}
