/*
 * Drives the page for creating a new tracked object of the kind named by the constructor's string
 * argument, and reports the outcome through a bool result source. The constructor maps that string
 * to an enum and a title, then wires the Ok, Cancel and contact-picker commands. InitializeAsync
 * loads the cached object list so that a new beacon can be tied to an existing object. OkAsync
 * validates the form and sends one create request. If the server answers with a required user
 * action, HandleUserAction stores the extra data in fields and either retries at once or waits for
 * the user to enter a captcha or SMS code and press Ok again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using TeltaVia.Api.Extensions;
using TeltaVia.Api.Shared.User;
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
using TeltaVia.ViewModels.Devices;

namespace TeltaVia.ViewModels
{
    public class ObservableObjectNewPageViewModel : BaseViewModel, IResultPageViewModel<bool>
    {
        /// <summary>
        /// Completed with true after a successful create, and canceled by CancelAsync. A failed
        /// create sets neither, so the page stays open and awaiting callers keep waiting.
        /// </summary>
        public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

        private readonly IContact _contact;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IToastPresenter _toastPresenter;
        private readonly IObservableObjectProvider _observableObjectProvider;
        private readonly IUserInteraction _userInteraction;
        private readonly IActiveDevice _activeDevice;

        /// <summary>
        /// Starts as an empty collection so bindings see a list before InitializeAsync replaces it
        /// with the loaded objects.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, string>> _observableObjectItemsList = new ObservableCollection<KeyValuePair<string, string>>();
        private bool _isBeaconOfObservableObject;
        private ExtendedObjectType _extendedObjectType;
        private string _title;
        private string _id;
        private string _login;
        private string _password;
        private string _phoneNumber;
        private string _name;
        private string _capchaCode;
        private bool _isLoading;
        private bool _isCapchaRequired;
        private string _capchaUri;
        private bool _isCodeRequired;
        private string _smsCode;
        /// <summary>
        /// _provider, _externalDeviceId and _capchaId are not bound to the UI. They come from a
        /// server user-action response and are sent with the next create request, so on a first
        /// attempt they are null.
        /// </summary>
        private string _provider;
        private string _externalDeviceId;
        private string _capchaId;

        public ObservableObjectNewPageViewModel(
            IViewModelPresenter viewModelPresenter,
            IToastPresenter toastPresenter,
            IObservableObjectProvider observableObjectProvider,
            IContact contact,
            IUserInteraction userInteraction,
            IActiveDevice activeDevice,
            string type)
        {
            _viewModelPresenter = viewModelPresenter;
            _toastPresenter = toastPresenter;
            _observableObjectProvider = observableObjectProvider;
            _contact = contact;
            _userInteraction = userInteraction;
            _activeDevice = activeDevice;

            // The type must be set before Title, which is derived from it. GetObservableObjectType
            // returns only None, Car, Moto or Beacon, so GetObservableObjectTitle never reaches
            // its throwing default here.
            ExtendedObjectType = GetObservableObjectType(type);

            Title = GetObservableObjectTitle(ExtendedObjectType);

            // The commands are created last. The IsLoading setter calls OkCommand and
            // CancelCommand, so IsLoading must not be assigned before this point.
            OkCommand = new AsyncCommand(OkAsync, CanOk);
            SelectFromContactsCommand = new AsyncCommand(SelectFromContactsAsync, CanSelectFromContacts);
            CancelCommand = new AsyncCommand(CancelAsync, CanCancel);
        }

        /// <summary>
        /// Left at its default until the user picks an item, so its Key is null. The beacon check
        /// in OkAsync rejects that, while for other types the null Key is sent as ObjectId.
        /// </summary>
        public KeyValuePair<string, string> ObservableObjectSelectedItem { get; set; }
        public Dictionary<string, string> ObservableObjectDictionary { get; set; }
        #region Properties
        public bool IsBeaconOfObservableObject
        {
            get => _isBeaconOfObservableObject;
            set
            {
                // Set to true only in InitializeAsync, after the user agrees to attach the beacon
                // to an existing object. It makes OkAsync require a selected item.
                _isBeaconOfObservableObject = value;
                OnPropertyChanged(nameof(IsBeaconOfObservableObject));
                OnPropertyChanged(nameof(IsBeacon));
            }
        }

        public bool IsBeacon => ExtendedObjectType == ExtendedObjectType.Beacon;

        public ExtendedObjectType ExtendedObjectType
        {
            get => _extendedObjectType;
            set
            {
                _extendedObjectType = value;
                OnPropertyChanged(nameof(ExtendedObjectType));
                OnPropertyChanged(nameof(IsBeacon));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public ObservableCollection<KeyValuePair<string, string>> ObservableObjectItemsList
        {
            get => _observableObjectItemsList;
            set
            {
                _observableObjectItemsList = value;
                OnPropertyChanged(nameof(ObservableObjectItemsList));
            }
        }

        public string Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(IsNew));
            }
        }

        public string Login
        {
            get => _login;
            set
            {
                _login = value;
                OnPropertyChanged(nameof(Login));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                _phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string CapchaCode
        {
            get => _capchaCode;
            set
            {
                _capchaCode = value;
                OnPropertyChanged(nameof(CapchaCode));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                // CanOk and CanCancel both read IsLoading, so refreshing them here disables Ok and
                // Cancel for as long as a request runs.
                OkCommand.ChangeCanExecute();
                CancelCommand.ChangeCanExecute();
            }
        }

        public bool IsCapchaRequired
        {
            get => _isCapchaRequired;
            set
            {
                _isCapchaRequired = value;
                OnPropertyChanged(nameof(IsCapchaRequired));
            }
        }

        public string CapchaUri
        {
            get => _capchaUri;
            set
            {
                _capchaUri = value;
                OnPropertyChanged(nameof(CapchaUri));
            }
        }

        public bool IsCodeRequired
        {
            get => _isCodeRequired;
            set
            {
                _isCodeRequired = value;
                OnPropertyChanged(nameof(IsCodeRequired));
            }
        }

        public string SMSCode
        {
            get => _smsCode;
            set
            {
                _smsCode = value;
                OnPropertyChanged(nameof(SMSCode));
            }
        }

        /// <summary>
        /// True while Id is null or empty. The Id setter raises the change for this property
        /// because the property has no field of its own.
        /// </summary>
        public bool IsNew => string.IsNullOrEmpty(Id);
        #endregion

        #region Ok Command

        public AsyncCommand OkCommand { get; set; }

        private bool CanOk()
        {
            return !IsLoading;
        }

        private async Task OkAsync(CancellationToken ct)
        {
            try
            {
                _log.Trace("SaveObjectAsync: Started.");

                // Each early return below still passes through the finally block, which sets
                // IsLoading back to false and re-enables the commands.
                IsLoading = true;
                if (IsBeaconOfObservableObject)
                {
                    if (string.IsNullOrEmpty(ObservableObjectSelectedItem.Key))
                    {
                        _toastPresenter.ShowToast(Strings.EnterObservableObjectText);
                        return;
                    }
                }

                // The captcha and SMS checks apply only after HandleUserAction has set their flags
                // in answer to an earlier server response.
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

                // Combines the form fields with any values stored from earlier user actions, such
                // as the chosen external device, provider or captcha id.
                var device = await _observableObjectProvider.CreateObjectAsync(new CreateObservableObjectRequest
                {
                    ObjectId = ObservableObjectSelectedItem.Key,
                    Login = Login,
                    Name = Name,
                    Password = Password,
                    PhoneNumber = PhoneNumber,
                    CapchaId = _capchaId,
                    CapchaCode = CapchaCode,
                    SmsCode = SMSCode,
                    ExternalDeviceId = _externalDeviceId,
                    Provider = _provider
                }, ct);

                // Uses the id returned by the create call to make the new object the active
                // device. The synchronize type also clears the data that depends on the previous
                // active device.
                await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData, ct, device.Id);

                await _viewModelPresenter.NavigateToRootAsync();
                await _viewModelPresenter.CloseViewModelAsync(this, false);

                // If the token is canceled, the delay throws. The general catch then shows the
                // message, and ResultSource is left unset even though the page has already closed.
                await Task.Delay(50, ct);

                ResultSource.SetResult(true);
                _log.Debug("SaveObjectAsync: Finished.");
            }
            catch (Api.Exceptions.UserRequiredActionException e)
            {
                // The server needs more input. Handling it may call OkAsync again; the nested call
                // has its own finally, and this outer finally then sets IsLoading to false a
                // second time.
                await HandleUserAction(e.UserActionModel, ct);
            }
            catch (Exception e)
            {
                // Any other failure resets the whole extra-step state, so the next Ok sends a
                // plain request without captcha, code, provider or device choice.
                IsCapchaRequired = false;
                CapchaCode = null;
                CapchaUri = null;
                _externalDeviceId = null;
                _capchaId = null;
                _provider = null;

                IsCodeRequired = false;
                _smsCode = null;

                _log.Error("SaveObjectAsync: Failed, " + e.Message + ".");

                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Clears the captcha and code state first, so that only the step named in this response is
        /// active. It runs from OkAsync's catch block, so an exception thrown here is not handled
        /// by OkAsync's other catch; only its finally runs.
        /// </summary>
        private async Task HandleUserAction(UserRequiredAction model, CancellationToken ct)
        {
            IsCapchaRequired = false;
            CapchaCode = null;
            CapchaUri = null;
            _externalDeviceId = null;
            _capchaId = null;
            IsCodeRequired = false;
            SMSCode = null;

            // Parses without regard to case, so a type of "capcha" matches Capcha. An unknown type
            // throws.
            if (Enum.TryParse(model.Type, true, out UserRequiredAction.UserActionTypeEnum type) == false)
            {
                throw new ApplicationException(Strings.CantAddDevice);
            }

            if (type == UserRequiredAction.UserActionTypeEnum.MultidevicesOrSelectToAdd)
            {
                // ToDictionary throws if two devices share a name.
                var values = model.Devices.ToDictionary(x => x.Name, y => y.ExternalId);

                // Shows device names to the user and returns the matching ExternalId. An empty
                // result means no choice, and the cleared state is kept.
                var externalDeviceId = await _viewModelPresenter.OpenViewModelAsync<string>(
                    typeof(SelectionPageViewModel),
                    ct,
                    new NamedParameter("title", Title),
                    new NamedParameter("values", values),
                    new NamedParameter("message", model.Message));

                if (string.IsNullOrEmpty(externalDeviceId) == false)
                {
                    _externalDeviceId = externalDeviceId;
                    // Retries the create with the chosen device id set. The nested call raises
                    // IsLoading again and repeats validation.
                    await OkAsync(ct);
                }
            }
            else if (type == UserRequiredAction.UserActionTypeEnum.Providers)
            {
                // Each provider name is both key and value, so the selection page returns the name
                // itself, which is stored in _provider.
                var provider = await _viewModelPresenter.OpenViewModelAsync<string>(
                    typeof(SelectionPageViewModel),
                    ct,
                    new NamedParameter("title", Title),
                    new NamedParameter("message", model.Message),
                    new NamedParameter("values", model.Providers.ToDictionary(x => x, y => y)));

                if (string.IsNullOrEmpty(provider) == false)
                {
                    _provider = provider;
                    await OkAsync(ct);
                }
            }
            else if (type == UserRequiredAction.UserActionTypeEnum.Capcha)
            {
                _toastPresenter.ShowToast(model.Message);
                IsCapchaRequired = true;

                var random = new Random();
                // Appends a random query value, so a server URI U becomes U?rnd=N with a new N
                // each time. The bound URI string therefore changes even if the server sends the
                // same address again.
                CapchaUri = model.CapchaUri + string.Format("?rnd={0}", random.Next());
                // No retry here. The id waits in the field until the user types the captcha and
                // presses Ok, which sends both.
                _capchaId = model.CapchaId;
            }
            else if (type == UserRequiredAction.UserActionTypeEnum.SMSCode)
            {
                _toastPresenter.ShowToast(model.Message);
                // Only reveals the code field. The create is sent again when the user enters the
                // code and presses Ok.
                IsCodeRequired = true;
            }
        }

        #endregion

        #region Cancel Command

        public AsyncCommand CancelCommand { get; set; }

        private bool CanCancel()
        {
            return !IsLoading;
        }

        private async Task CancelAsync(CancellationToken ct)
        {
            // The result is canceled before the page closes, so callers awaiting ResultSource
            // resume with a cancellation rather than true.
            ResultSource.SetCanceled();

            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        #endregion

        public override async Task InitializeAsync(CancellationToken ct)
        {
            try
            {
                // The cached objects are keyed by Id. Duplicate ids make ToDictionary throw, which
                // the general catch reports with its fixed message.
                ObservableObjectDictionary = await GetObservableObjectDictionary(ct);
                ObservableObjectItemsList = new ObservableCollection<KeyValuePair<string, string>>(ObservableObjectDictionary);
                // Offers to attach the beacon only for the Beacon type and only when at least one
                // object exists. Declining keeps the page as a plain new beacon.
                if (IsBeacon == true && ObservableObjectItemsList != null && ObservableObjectItemsList.Count > 0)
                {
                    if (await _userInteraction.ShowConfirmationAsync(Strings.BeaconAddChoiceMessage, GetObservableObjectTitle(ExtendedObjectType.Beacon),
                        Strings.YesText, Strings.NoText))
                    {
                        IsBeaconOfObservableObject = true;
                    }
                }
            }
            catch (Api.Exceptions.ApiException e)
            {
                // API errors show their own message. Any other exception falls through to the
                // general catch, which shows a fixed message.
                _toastPresenter.ShowToast(e.Message);
                _log.Error(e.Message, e);
            }
            catch (Exception e)
            {
                _log.Error("GetObservableObjects: Failed, " + e.Message + ".");
                _toastPresenter.ShowToast("Ошибка при получении списка объектов. Обратитесь в поддержку Угона.нет");
            }
        }

        private async Task<Dictionary<string, string>> GetObservableObjectDictionary(CancellationToken ct)
        {
            return (await _observableObjectProvider.GetObservableObjectsCachedAsync(ct)).ToDictionary(observableObject => observableObject.Id, observableObject => observableObject.Name);
        }

        private ExtendedObjectType GetObservableObjectType(string type)
        {
            // Matching is case-sensitive: "car" or any other unknown string, like null, gives
            // None.
            if (type != null)
                switch (type)
                {
                    case "Car":
                        return ExtendedObjectType.Car;
                    case "Moto":
                        return ExtendedObjectType.Moto;
                    case "Beacon":
                        return ExtendedObjectType.Beacon;
                }

            return ExtendedObjectType.None;
        }

        private string GetObservableObjectTitle(ExtendedObjectType type)
        {
            switch (type)
            {
                // None yields a null title, so the page shows no heading for an unknown type.
                case ExtendedObjectType.None:
                    return null;

                case ExtendedObjectType.Car:
                    return "Новый автомобиль";

                case ExtendedObjectType.Moto:
                    return "Новый мотоцикл";

                case ExtendedObjectType.Beacon:
                    return "Новый маяк";

                default:
                    // Reached only for enum members other than the four listed. The constructor
                    // cannot produce such a member.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        #region Select From Contacts Command

        public System.Windows.Input.ICommand SelectFromContactsCommand { get; set; }

        private bool CanSelectFromContacts()
        {
            // Always enabled, including while a create request is loading.
            return true;
        }

        private async Task SelectFromContactsAsync(CancellationToken ct)
        {
            var phoneNumbers = await _contact.PickContactPhoneNumbersAsync();

            // A canceled pick or a contact without numbers leaves PhoneNumber unchanged.
            if (phoneNumbers == null || phoneNumbers.Count == 0)
            {
                return;
            }

            if (phoneNumbers.Count == 1)
            {
                // A single number is used without prompting, after conversion to the API phone
                // format. An empty number is skipped.
                var phoneNumber = phoneNumbers.FirstOrDefault();

                if (string.IsNullOrEmpty(phoneNumber) == false)
                {
                    PhoneNumber = phoneNumber.ToApiPhoneNumber();
                }
            }
            else
            {
                try
                {
                    // Lists every number as a choice. An empty result leaves PhoneNumber as it
                    // was.
                    var result = await _userInteraction.DisplayActionSheetAsync(
                        Strings.ChoosePhoneNumber,
                        Strings.CancelText, null,
                        phoneNumbers.ToArray());

                    if (string.IsNullOrEmpty(result) == false)
                    {
                        PhoneNumber = result.ToApiPhoneNumber();
                    }
                }
                catch
                {
                    // Any failure of the action sheet shows a fixed toast and leaves PhoneNumber
                    // unchanged.
                    _toastPresenter.ShowToast("Не удалось выбрать номер телефона");
                }
            }
        }
        #endregion
    }
}
