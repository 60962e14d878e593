/*
 * A page view model that finishes a registration by checking a confirmation code, and exposes a
 * bool result source for whoever opened the page. OkCommand sends the stored password, the current
 * username and the entered code to the user service. On success it completes the result with true
 * and closes the page; on failure it shows the exception message. CancelCommand cancels the result
 * and closes the page, and RetrySMSCommand asks the service to send the code again, then shows a
 * toast. A FluentValidation validator fills an error dictionary that backs INotifyDataErrorInfo,
 * which is kept apart from the HasErrors flag that the commands set.
 */
using FluentValidation;
using FluentValidation.Results;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Extensions;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels
{
    public class ConfirmRegistrationPageViewModel : BaseViewModel, INotifyDataErrorInfo, IResultPageViewModel<bool>
    {
        private readonly IUserService _userService;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly ICurrentUser _currentUser;
        private readonly IToastPresenter _toastPresenter;
        private readonly AbstractValidator<ConfirmRegistrationPageViewModel> _confirmValidator;
        /// <summary>
        /// This is received through the constructor and passed unchanged to
        /// ConfirmRegistrationAsync. No property exposes it.
        /// </summary>
        private readonly string _password;

        /// <summary>
        /// OK completes this with true and Cancel cancels it, in both cases before the page is
        /// closed.
        /// </summary>
        public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

        public ConfirmRegistrationPageViewModel(
            IUserService userService,
            IViewModelPresenter viewModelPresenter,
            ICurrentUser currentUser,
            IToastPresenter toastPresenter,
            string password)
        {
            _userService = userService;
            _viewModelPresenter = viewModelPresenter;
            _currentUser = currentUser;
            _toastPresenter = toastPresenter;
            _password = password;
            _confirmValidator = new ConfirmValidator();
            _errors = new Dictionary<string, List<string>>();
            OkCommand = new AsyncCommand(OkAsync);
            CancelCommand = new AsyncCommand(CancelAsync);
            RetrySMSCommand = new AsyncCommand(RetrySMSAsync, CanRetrySMS);
        }

        private AbstractValidator<ConfirmRegistrationPageViewModel> GetValidator()
        {
            return _confirmValidator;
        }

        /// <summary>
        /// The result is set before the close call, so it is already completed even if closing
        /// throws.
        /// </summary>
        private async Task SuccessCloseAsync()
        {
            ResultSource.SetResult(true);
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// This flag is set only by the commands. Code that reads HasErrors through
        /// INotifyDataErrorInfo gets the explicit implementation below, which looks only at
        /// validation errors.
        /// </summary>
        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public bool HasErrors
        {
            get { return _hasErrors; }
            set
            {
                _hasErrors = value;
                OnPropertyChanged("HasErrors");
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public string ConfirmationCode
        {
            get { return _confirmationCode; }
            set
            {
                _confirmationCode = value;
                OnPropertyChanged("ConfirmationCode");
            }
        }


        public AsyncCommand OkCommand { get; set; }
        private async Task OkAsync(CancellationToken ct)
        {
            try
            {
                // HasErrors is cleared before the call so a previous failure stops showing while
                // the retry runs. ErrorMessage keeps its old text until a new failure replaces it.
                IsLoading = true;
                HasErrors = false;
                await _userService.ConfirmRegistrationAsync(_password, _currentUser.Username, ConfirmationCode, ct);
                // This runs only if confirmation did not throw. If closing throws, its message
                // also ends up in the catch block.
                await SuccessCloseAsync();
            }
            catch (Exception ex)
            {
                // Every exception, including cancellation through ct, is shown by its Message.
                ErrorMessage = ex.Message;
                HasErrors = true;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public AsyncCommand CancelCommand { get; set; }
        private async Task CancelAsync(CancellationToken ct)
        {
            // Unlike OK and Retry, this does not look at IsLoading, so it can run while a request
            // is still in progress.
            ResultSource.SetCanceled();
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        public AsyncCommand RetrySMSCommand { get; set; }
        private async Task RetrySMSAsync(CancellationToken ct)
        {
            try
            {
                IsLoading = true;
                HasErrors = false;
                await _userService.SendConfirmationCodeAsync(_currentUser.Username, ct);
                _toastPresenter.ShowToast(Strings.SMSSentText);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                HasErrors = true;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// This blocks a resend while any request started by these commands is loading.
        /// </summary>
        private bool CanRetrySMS()
        {
            return !IsLoading;
        }

        public class ConfirmValidator : AbstractValidator<ConfirmRegistrationPageViewModel>
        {
            public ConfirmValidator()
            {
                // With Stop, validation ends at the first failing check in the rule chain.
                CascadeMode = CascadeMode.Stop;

                // For strings, NotEmpty also rejects null and whitespace-only values.
                RuleFor(p => p.ConfirmationCode).NotEmpty().WithMessage(Strings.ConfirmationCodeRequiredErrorMessage);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name returns the messages for all properties as one flat list.
            if (string.IsNullOrEmpty(propertyName))
                return _errors.SelectMany(err => err.Value.ToList()).ToList();

            // An unknown property, or one whose list was cleared, gets a new empty list. Known
            // lists are returned as copies.
            return _errors.ContainsKey(propertyName) && _errors[propertyName].Any()
                ? _errors[propertyName].ToList()
                : new List<string>();
        }

        /// <summary>
        /// Properties whose lists were emptied by per-property validation do not count as errors
        /// here.
        /// </summary>
        bool INotifyDataErrorInfo.HasErrors => _errors.Any(propErrors => propErrors.Value.Any());
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        protected void OnErrorsChanged(DataErrorsChangedEventArgs e)
        {
            ErrorsChanged?.Invoke(this, e);
        }

        private Dictionary<string, List<string>> _errors;
        private bool _isLoading;
        private string _errorMessage;
        private bool _hasErrors;
        private string _confirmationCode;

        public bool Validate()
        {
            var result = GetValidator().Validate(this);
            if (result.IsValid)
            {
                _errors.Clear();
                OnErrorsChanged(new DataErrorsChangedEventArgs(null));
                return true;
            }
            // The dictionary is keyed by property name. With one rule and the Stop cascade, at
            // most one failure arrives for ConfirmationCode, so keys cannot collide.
            _errors = result.Errors.ToDictionary(e => e.PropertyName, e => new List<string> { e.ErrorMessage });
            OnErrorsChanged(new DataErrorsChangedEventArgs(null));
            return false;
        }

        /// <summary>
        /// This checks one property with a validator the caller passes in. IncludeProperties runs
        /// only the rules for that property.
        /// </summary>
        public void Validate(AbstractValidator<ConfirmRegistrationPageViewModel> validator, string propertyName)
        {
            var result = validator.Validate(this, options => options.IncludeProperties(propertyName));
            if (!result.IsValid)
            {
                _errors[propertyName] = result.Errors
                    .Where(e => e.PropertyName == propertyName)
                    .Select(e => e.ErrorMessage).ToList();
            }
            else
            {
                if (_errors.ContainsKey(propertyName))
                {
                    // The list is emptied but the key stays. GetErrors and the interface HasErrors
                    // treat an empty list as no errors.
                    _errors[propertyName].Clear();
                }
            }

            // The event is raised whether the property passed or failed, so bound views refresh in
            // both cases.
            OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
