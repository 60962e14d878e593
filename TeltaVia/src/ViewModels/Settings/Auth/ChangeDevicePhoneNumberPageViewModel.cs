/*
 * Edits the phone number of the active device and returns the saved number to the caller that
 * opened the page. The field starts with the active device's number and can be typed in or filled
 * from a contact. OK checks the number against the device's stored phone entries and sends the
 * update through the object provider. It then resynchronises the active device and only after that
 * sets ResultSource and closes. Cancel marks the result as canceled, and any failure keeps the
 * page open with a toast.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Extensions;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Helpers;
using TeltaVia.Models.Device;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.ContactPicker;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Settings.Auth
{
    public class ChangeDevicePhoneNumberPageViewModel : BaseViewModel, IResultPageViewModel<Phone>
    {
        private readonly IToastPresenter _toastPresenter;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IContact _contact;
        private readonly IActiveDevice _activeDevice;
        private readonly IObservableObjectProvider _observableObjectProvider;
        private readonly IUserInteraction _userInteraction;

        /// <summary>
        /// Completed with the saved Phone by OkAsync or canceled by CancelAsync; while errors keep
        /// the page open it stays pending.
        /// </summary>
        public AsyncResultSource<Phone> ResultSource { get; } = new AsyncResultSource<Phone>();

        public ChangeDevicePhoneNumberPageViewModel(IToastPresenter toastPresenter,
                                                    IViewModelPresenter viewModelPresenter,
                                                    IContact contact,
                                                    IActiveDevice activeDevice,
                                                    IObservableObjectProvider observableObjectProvider,
                                                    IUserInteraction userInteraction)
        {
            _toastPresenter = toastPresenter;
            _viewModelPresenter = viewModelPresenter;
            _contact = contact;
            _activeDevice = activeDevice;
            _observableObjectProvider = observableObjectProvider;
            _userInteraction = userInteraction;

            // Pre-filled from the active device, so pressing OK without editing hits the
            // unchanged-number check.
            PhoneNumber = _activeDevice.PhoneNumber;

            OkCommand = new AsyncCommand(OkAsync);
            CancelCommand = new AsyncCommand(CancelAsync);
            SelectFromContactsCommand = new AsyncCommand(SelectFromContactsAsync);
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        #region Commands

        public AsyncCommand OkCommand { get; set; }
        private async Task OkAsync(CancellationToken ct)
        {
            try
            {
                // Every early return and every exception passes through finally, so IsLoading is
                // always reset.
                IsLoading = true;
                if (string.IsNullOrWhiteSpace(_activeDevice.PhoneNumber))
                {
                    _toastPresenter.ShowToast("Номер телефона активного устройства не определен");
                    return;
                }
                // Stored numbers are normalised with ToApiPhoneNumber but the active device number
                // is compared as it is, so a match needs it to be in that form already; the Id of
                // the matching entry names the number to replace.
                var phone = _activeDevice?.Device?.PhoneNumbers?.FirstOrDefault(phone => phone.Number.ToApiPhoneNumber().Equals(_activeDevice?.PhoneNumber));
                if (phone == null)
                {
                    _toastPresenter.ShowToast("Объект номера телефона активного устройства не найден");
                    return;
                }
                // The typed number is normalised the same way, so another spelling of the current
                // number still counts as unchanged.
                if (PhoneNumber.ToApiPhoneNumber().Equals(_activeDevice.PhoneNumber))
                {
                    _toastPresenter.ShowToast("Номера телефона активного устройства не изменился, попробуйте еще раз");
                    return;
                }
                // The update is sent with the typed text as entered, not in its normalised form.
                var result = await _observableObjectProvider.UpdatePhoneNumberAsync(_activeDevice?.DeviceId, phone.Id, PhoneNumber, ct);
                // After the update the active device is resynchronised, and its number is compared
                // with the returned one; a mismatch leaves the page open with a toast and no
                // result.
                await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.Update, ct, null);
                if (!result.Number.ToApiPhoneNumber().Equals(_activeDevice.PhoneNumber))
                {
                    _toastPresenter.ShowToast("Номер телефона активного устройства не был обновлен. Обратитесь в поддержку.");
                    return;
                }
                ResultSource.SetResult(result);
                await _viewModelPresenter.CloseViewModelAsync(this);
            }
            catch (Exception ex)
            {
                // Errors from the update or the sync are logged with the exception and shown;
                // ResultSource stays pending, so the user can try again.
                _log.Error(ex.Message, ex);
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public AsyncCommand CancelCommand { get; set; }
        private async Task CancelAsync(CancellationToken ct)
        {
            // The result is settled before the page is closed.
            ResultSource.SetCanceled();
            await _viewModelPresenter.CloseViewModelAsync(this);
        }

        public AsyncCommand SelectFromContactsCommand { get; set; }
        private async Task SelectFromContactsAsync(CancellationToken ct)
        {
            var numbers = await _contact.PickContactPhoneNumbersAsync();
            if (numbers == null || numbers.Count == 0)
            {
                return;
            }

            // A single number is used directly; two or more are offered in an action sheet, one
            // button per number.
            if (numbers.Count == 1)
            {
                var number = numbers.FirstOrDefault();
                if (!string.IsNullOrEmpty(number))
                {
                    PhoneNumber = PhoneNumberHelper.ToApiPhoneNumber(number);
                }
            }
            else
            {
                try
                {
                    var result = await _userInteraction.DisplayActionSheetAsync(
                                                   Strings.ChoosePhoneNumber,
                                                   Strings.CancelText, null, numbers.ToArray());
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Both paths store the chosen number in API form through
                        // PhoneNumberHelper.
                        PhoneNumber = PhoneNumberHelper.ToApiPhoneNumber(result);
                    }
                }
                catch
                {
                    _toastPresenter.ShowToast("Не удалось выбрать номер телефона");
                }
            }
        }
        #endregion
    }
}
