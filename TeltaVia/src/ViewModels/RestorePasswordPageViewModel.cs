/*
 * Drives a two-step password reset. RestoreCommand sends the phone number, prefilled from the
 * current user, together with a new password to IUserService, then switches the page to asking for
 * a confirmation code. ConfirmRestoreCommand sends that code, stores the new password on
 * ICurrentUser and closes the page with a true result, while CancelCommand cancels ResultSource
 * and closes. Each setter re-validates only the changed property against the rule set for the
 * current step, chosen by CanInputConfirmationCode, and keeps the messages in _errors for
 * INotifyDataErrorInfo. Failures thrown by the service go to ErrorMessage and the public HasErrors
 * flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using TeltaVia.Extensions;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.User;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels
{
    public class RestorePasswordPageViewModel : BaseViewModel, IResultPageViewModel<bool>, INotifyDataErrorInfo
    {
        private readonly IUserService _userService;
        private readonly ICurrentUser _currentUser;
        private readonly IViewModelPresenter _viewModelPresenter;
        /// <summary>
        /// First-step rules for phone and new password, used while CanInputConfirmationCode is
        /// false.
        /// </summary>
        private readonly AbstractValidator<RestorePasswordPageViewModel> _registerValidator;
        private readonly AbstractValidator<RestorePasswordPageViewModel> _confirmValidator;

        private string _phoneNumber;
        private bool _isLoading;
        private string _errorMessage;
        private bool _hasErrors;
        private string _newPassword;
        private string _confirmPassword;
        private string _confirmationCode;
        private bool _canInputConfirmationCode;
        /// <summary>
        /// Snapshot of NewPassword taken when the reset request is sent. ConfirmRestoreAsync saves
        /// this value, so edits to NewPassword after the request do not change what is stored.
        /// </summary>
        private string _newPasswordCached;
        /// <summary>
        /// Validation messages by property name, read by GetErrors and the explicit
        /// INotifyDataErrorInfo.HasErrors.
        /// </summary>
        private Dictionary<string, List<string>> _errors;

        public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

        public RestorePasswordPageViewModel(
            IUserService userService,
            ICurrentUser currentUser,
            IViewModelPresenter viewModelPresenter)
        {
            _userService = userService;
            _currentUser = currentUser;
            _viewModelPresenter = viewModelPresenter;
            _registerValidator = new RegisterValidator();
            _confirmValidator = new ConfirmValidator();
            // The validators and _errors are assigned before PhoneNumber is set, because that
            // setter immediately runs Validate, which reads both.
            _errors = new Dictionary<string, List<string>>();

            // Prefills the phone number from the current user's Username. This runs the first-step
            // PhoneNumber rule at once, so an empty Username leaves a required-field message in
            // _errors from the start.
            PhoneNumber = _currentUser.Username;

            RestoreCommand = new AsyncCommand(RestoreAsync);
            CancelCommand = new AsyncCommand(CancelAsync);
            ConfirmRestoreCommand = new AsyncCommand(ConfirmRestoreAsync);
        }

        private async Task SuccessCloseAsync()
        {
            ResultSource.SetResult(true);
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        /// <summary>
        /// Each setter ends here, so every change is validated against GetValidator's current rules
        /// for that one property. Properties without rules, such as IsLoading, pass and still raise
        /// ErrorsChanged.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            Validate(GetValidator(), propertyName);
        }

        private AbstractValidator<RestorePasswordPageViewModel> GetValidator()
        {
           if (!CanInputConfirmationCode)
            {
                return _registerValidator;
            }

            return _confirmValidator;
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
        /// Reports failures thrown by the service calls. This is separate from
        /// INotifyDataErrorInfo.HasErrors, which reports field errors.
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

        public string NewPassword
        {
            get => _newPassword;
            set
            {
                _newPassword = value;
                OnPropertyChanged();
            }
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                _confirmPassword = value;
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

        /// <summary>
        /// Setting this also changes which validator later property changes use.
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

        public AsyncCommand RestoreCommand { get; set; }

        /// <summary>
        /// Caches the password before the await, requests the reset, then enters the code step. If
        /// the service throws, the step is unchanged and e.Message is shown. IsLoading is cleared
        /// in finally.
        /// </summary>
        private async Task RestoreAsync(CancellationToken ct)
        {
            try
            {
                IsLoading = true;
                HasErrors = false;
                _newPasswordCached = NewPassword;
                await _userService.RestoreUserPasswordAsync(PhoneNumber, _newPasswordCached, ct);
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

        public AsyncCommand CancelCommand { get; set; }

        /// <summary>
        /// Marks ResultSource as canceled instead of setting a result, then closes the view model.
        /// </summary>
        private async Task CancelAsync(CancellationToken ct)
        {
            ResultSource.SetCanceled();
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        public AsyncCommand ConfirmRestoreCommand { get; set; }


        /// <summary>
        /// Order: the service confirms with the current PhoneNumber and code, the page leaves the
        /// code step, the cached password is saved on the current user, and only then does the page
        /// close with true. If the service throws, the code step stays open for another try. If
        /// SetPasswordAsync throws, the step has already been left and the error is shown without
        /// closing.
        /// </summary>
        private async Task ConfirmRestoreAsync(CancellationToken ct)
        {
            try
            {
                IsLoading = true;
                HasErrors = false;
                await _userService.ConfirmRestoreUserPasswordAsync(PhoneNumber, ConfirmationCode, ct);
                CanInputConfirmationCode = false;
                await _currentUser.SetPasswordAsync(_newPasswordCached);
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

        #region INotifyDataErrorInfo implementation

        /// <summary>
        /// A null or empty name returns all messages flattened; unknown names or cleared lists
        /// return an empty list.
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
        /// True while any stored list is non-empty.
        /// </summary>
        bool INotifyDataErrorInfo.HasErrors => _errors.Any(propErrors => propErrors.Value.Any());

        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        protected void OnErrorsChanged(System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            ErrorsChanged?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Full check for the current step. On failure it replaces the whole dictionary with the
        /// messages grouped by property and raises ErrorsChanged once with a null property name.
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
        /// Per-property check. A failure replaces that property's list, while a pass empties an
        /// existing list but keeps its key; ErrorsChanged fires either way.
        /// </summary>
        public void Validate(AbstractValidator<RestorePasswordPageViewModel> validator, string propertyName)
        {
            var results = validator.Validate(this, options => { options.IncludeProperties(propertyName); });

            if (!results.IsValid)
            {
                _errors[propertyName] = results.Errors
                    .Where(e => e.PropertyName == propertyName)
                    .Select(e => e.ErrorMessage)
                    .ToList();
            }
            else if (_errors.ContainsKey(propertyName))
            {
                _errors[propertyName].Clear();
            }

            OnErrorsChanged(new System.ComponentModel.DataErrorsChangedEventArgs(propertyName));
        }

        public class RegisterValidator : AbstractValidator<RestorePasswordPageViewModel>
        {
            public RegisterValidator()
            {
                CascadeMode = CascadeMode.Stop;

                RuleFor(p => p.PhoneNumber).NotEmpty().WithMessage(Strings.PhoneNumberRequiredErrorMessage);
                RuleFor(p => p.NewPassword).NotEmpty().WithMessage(Strings.PasswordRequiredErrorMessage);
                RuleFor(p => p.NewPassword).MinimumLength(6).WithMessage(Strings.PasswordInvalidLengthErrorMessage);
                // Allows digits and letters only, at least six of them, with at least one digit
                // and one A-z character. For example, "abc123" matches, while "abc12!" fails here
                // even though the registration rule allows it.
                RuleFor(p => p.NewPassword)
                    .Matches("^(?=.*[0-9])(?=.*[A-z])[0-9a-zA-Z]{6,}$")
                    .WithMessage(Strings.PasswordInvalidErrorMessage);

                RuleFor(p => p.ConfirmPassword)
                    .NotEmpty()
                    .WithMessage(Strings.PasswordConfirmationRequiredErrorMessage);

                // Checked only when ConfirmPassword itself changes or Validate() runs, because
                // per-property validation includes just the changed property.
                RuleFor(p => p.ConfirmPassword)
                    .Equal(p => p.NewPassword)
                    .WithMessage(Strings.PasswordConfirmationEqualPasswordErrorMessage);
            }
        }

        /// <summary>
        /// Code step: ConfirmationCode must not be empty.
        /// </summary>
        public class ConfirmValidator : AbstractValidator<RestorePasswordPageViewModel>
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
