/*
 * Backs the authorization settings page for the active device. On resume it copies device and user
 * state into bindable properties, and its commands open child pages or send SMS commands. Each
 * child page is opened through the router, and the value it returns (a name, phone, code or bool)
 * decides whether anything is sent or saved. SMS commands are built by CreateCommand and
 * PrepareCommandViewModel and then handed to the command executor over the SMS transport. Several
 * commands log a failure and show it as a toast instead of rethrowing it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models;
using TeltaVia.Models.Commands;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.Common;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Control.CommandExecutor;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Api.Extensions;
using Xamarin.Forms;
using Xamarin.Essentials;
using TeltaVia.Resources;
using TeltaVia.Services.CCode;
using TeltaVia.Services.User;
using TeltaVia.Essentials;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Command = TeltaVia.Models.Commands.Command;

namespace TeltaVia.ViewModels.Settings.Auth
{
	public class AuthSettingsGroupPageViewModel : BasePageViewModel
	{
		private readonly IActiveDevice _activeDevice;
		private readonly IToastPresenter _toastPresenter;
		private readonly IRouter _router;
		private readonly IObservableObjectProvider _observableObjectProvider;
		private readonly ICommandExecutor _commandExecutor;
		private readonly IUserInteraction _userInteraction;
		private readonly ICcodeService _ccodeService;
		private readonly ICurrentUser _currentUser;

		private bool _isLoading;
		private bool _isActiveDeviceProblem;
		private bool _isProviderMagicSystems;
		private bool _isBeacon;
		private bool _isMagicSystemsBeacon;
		private bool _isMagicSystemsDevice;
		private string _objectName;
		private string _deviceLogin;
		private string _devicePhoneNumber;
		private string _fullName;
		private bool _isDemoAccount;
		private bool _isHiddenPhoneNumber;
		private string _altAuthByPinStatusText;
		private string _altAuthByPinStatusDescription;

		public AuthSettingsGroupPageViewModel(
			IActiveDevice activeDevice,
			IToastPresenter toastPresenter,
			IRouter router,
			IObservableObjectProvider observableObjectProvider,
			ICommandExecutor commandExecutor,
			IUserInteraction userInteraction,
			ICcodeService ccodeService,
			ICurrentUser currentUser)
		{
			_activeDevice = activeDevice;
			_toastPresenter = toastPresenter;
			_router = router;
			_observableObjectProvider = observableObjectProvider;
			_commandExecutor = commandExecutor;
			_userInteraction = userInteraction;
			_ccodeService = ccodeService;
			_currentUser = currentUser;

			ChangeObjectNameCommand = new AsyncCommand(ChangeObjectNameAsync, CanChangeObjectName);
			ChangeDeviceLoginAndPassCommand = new AsyncCommand(ChangeDeviceLoginAndPassAsync, CanChangeDeviceLoginAndPass);
			ChangeDevicePhoneNumberCommand = new AsyncCommand(ChangeDevicePhoneNumberAsync, CanChangeDevicePhoneNumber);
			AddControlPhoneNumberCommand = new AsyncCommand(AddControlPhoneNumberAsync, CanAddControlPhoneNumber);
			InitMainPhoneNumberCommand = new AsyncCommand(InitMainPhoneNumberAsync, CanInitMainPhoneNumber);
			ChangeCcodeCommand = new AsyncCommand(ChangeCcodeAsync, CanChangeCcode);
			ResetCcodeCommand = new AsyncCommand(ResetCcodeAsync, CanResetCcode);
			ChangeAuthByPinStatusCommand = new AsyncCommand(ChangeAuthByPinStatusAsync, CanChangeAuthByPinStatus);
			GoToAccountSettingsCommand = new AsyncCommand(GoToAccountSettingsAsync, CanGoToAccountSettings);
		}

		/// <summary>
		/// Only the three commands whose predicate reads HasInternetConnection need their
		/// CanExecute re-evaluated; the other predicates always return true.
		/// </summary>
		public override void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			base.OnConnectivityChanged(sender, e);

			ChangeObjectNameCommand.ChangeCanExecute();
			ChangeDeviceLoginAndPassCommand.ChangeCanExecute();
			ChangeDevicePhoneNumberCommand.ChangeCanExecute();
		}

		/// <summary>
		/// RefreshAsync runs synchronously, so the page state is filled in before base.ResumeAsync
		/// is awaited.
		/// </summary>
		public override async Task ResumeAsync()
		{
			try
			{
				IsLoading = true;
				RefreshAsync();
			}
			finally
			{
				IsLoading = false;
			}

			await base.ResumeAsync();
		}

		private void RefreshAsync()
		{
			try
			{
				IsLoading = true;
				// Without a device id nothing else is refreshed and only IsActiveDeviceProblem is
				// set; the finally block still clears IsLoading.
				if (_activeDevice?.DeviceId == null)
				{
					IsActiveDeviceProblem = true;
					return;
				}

				IsProviderMagicSystems = App.IsProviderMagicSystems;
				// "Beacon".ToLower() gives "beacon", so only a Type exactly equal to "beacon"
				// counts as a beacon.
				IsBeacon = _activeDevice.Device.Type == "Beacon".ToLower();
				// These two flags split provider devices: with IsProviderMagicSystems set, exactly
				// one of them is true, and without it both are false.
				IsMagicSystemsBeacon = IsProviderMagicSystems && IsBeacon;
				IsMagicSystemsDevice = IsProviderMagicSystems && !IsBeacon;

				ObjectName = _activeDevice?.ObjectName;
				DeviceLogin = _activeDevice?.Device?.Login;

				// The number is hidden when it is missing or when App.IsProviderMagicSystems is set;
				// when hidden, DevicePhoneNumber is not cleared.
				if (_activeDevice?.PhoneNumber != null && !App.IsProviderMagicSystems)
				{
					DevicePhoneNumber = _activeDevice?.PhoneNumber;
					IsHiddenPhoneNumber = false;
				}
				else
				{
					IsHiddenPhoneNumber = true;
				}

				FullName = _currentUser.FullName;
				IsDemoAccount = _currentUser.IsDemoAccount;
				// UpdateAltAuthProperties is async void and is not awaited, so
				// AltAuthByPinStatusText can change after RefreshAsync has returned.
				UpdateAltAuthProperties();
			}
			catch (Exception e)
			{
				// Any exception while reading device or user state is logged and shown as a toast,
				// and properties assigned before the failure keep their new values.
				_log.Error(e.Message);
				_toastPresenter.ShowToast(e.Message);
			}
			finally
			{
				IsLoading = false;
			}
		}

		public bool IsLoading
		{
			get => _isLoading;
			set
			{
				_isLoading = value;
				OnPropertyChanged(nameof(IsLoading));
			}
		}

		public bool IsActiveDeviceProblem
		{
			get => _isActiveDeviceProblem;
			set
			{
				_isActiveDeviceProblem = value;
				OnPropertyChanged(nameof(IsActiveDeviceProblem));
			}
		}

		public bool IsProviderMagicSystems
		{
			get => _isProviderMagicSystems;
			set
			{
				_isProviderMagicSystems = value;
				OnPropertyChanged(nameof(IsProviderMagicSystems));
			}
		}

		public bool IsBeacon
		{
			get => _isBeacon;
			set
			{
				_isBeacon = value;
				OnPropertyChanged(nameof(IsBeacon));
			}
		}

		public bool IsMagicSystemsBeacon
		{
			get => _isMagicSystemsBeacon;
			set
			{
				_isMagicSystemsBeacon = value;
				OnPropertyChanged(nameof(IsMagicSystemsBeacon));
			}
		}

		public bool IsMagicSystemsDevice
		{
			get => _isMagicSystemsDevice;
			set
			{
				_isMagicSystemsDevice = value;
				OnPropertyChanged(nameof(IsMagicSystemsDevice));
			}
		}

		public string ObjectName
		{
			get => _objectName;
			set
			{
				_objectName = value;
				OnPropertyChanged(nameof(ObjectName));
			}
		}

		public string DeviceLogin
		{
			get => _deviceLogin;
			set
			{
				_deviceLogin = value;
				OnPropertyChanged(nameof(DeviceLogin));
			}
		}

		public string DevicePhoneNumber
		{
			get => _devicePhoneNumber;
			set
			{
				_devicePhoneNumber = value;
				OnPropertyChanged(nameof(DevicePhoneNumber));
			}
		}

		public string FullName
		{
			get => _fullName;
			set
			{
				_fullName = value;
				OnPropertyChanged(nameof(FullName));
			}
		}

		public bool IsDemoAccount
		{
			get => _isDemoAccount;
			set
			{
				_isDemoAccount = value;
				OnPropertyChanged(nameof(IsDemoAccount));
			}
		}

		public bool IsHiddenPhoneNumber
		{
			get => _isHiddenPhoneNumber;
			set
			{
				_isHiddenPhoneNumber = value;
				OnPropertyChanged(nameof(IsHiddenPhoneNumber));
			}
		}

		public AsyncCommand ChangeObjectNameCommand { get; set; }
		private bool CanChangeObjectName()
		{
			return HasInternetConnection;
		}

		private async Task ChangeObjectNameAsync(CancellationToken ct)
		{
			// The current name seeds the editor page; a null result or an unchanged name ends here
			// without a server call.
			var newObjectName = await _router.RouteAsync<string>(Routes.ChangeObjectName(ObjectName), ct);

			if (newObjectName == null || newObjectName.Equals(ObjectName))
			{
				return;
			}

			try
			{
				// The server rename runs first, and the active device and bound property are
				// updated only if it succeeds, so a failure leaves both showing the old name.
				await _observableObjectProvider.RenameObjectAsync(newObjectName, _activeDevice.ObjectId, ct);
				_activeDevice.ObjectName = newObjectName;
				ObjectName = newObjectName;
			}
			catch (Exception e)
			{
				_log.Error($"Rename ObjectName Id = { _activeDevice.ObjectId }, newObjectName = { newObjectName }: Failed, { e.Message }.");
				_toastPresenter.ShowToast(e.Message);
			}
		}

		public AsyncCommand ChangeDeviceLoginAndPassCommand { get; set; }
		private bool CanChangeDeviceLoginAndPass()
		{
			return HasInternetConnection;
		}

		private async Task ChangeDeviceLoginAndPassAsync(CancellationToken ct)
		{
			// The success toast appears only when the child page returns true.
			var result = await _router.RouteAsync<bool>(Routes.ChangeDeviceLoginAndPass(false), ct);
			if (result)
			{
				_toastPresenter.ShowToast("Пароль устройства изменён успешно");
			}
		}

		public AsyncCommand ChangeDevicePhoneNumberCommand { get; set; }
		private bool CanChangeDevicePhoneNumber()
		{
			return HasInternetConnection;
		}

		private async Task ChangeDevicePhoneNumberAsync(CancellationToken ct)
		{
			var phone = await _router.RouteAsync<TeltaVia.Models.Device.Phone>(Routes.ChangeDevicePhoneNumber(), ct);

			// A null result keeps the number that is already shown.
			if (phone != null)
			{
				DevicePhoneNumber = phone.Number;
			}
		}

		public AsyncCommand AddControlPhoneNumberCommand { get; set; }
		private bool CanAddControlPhoneNumber() { return true; }
		private async Task AddControlPhoneNumberAsync(CancellationToken ct)
		{
			try
			{
				// A null result from the child page means no SMS is sent.
				var newControlPhone = await _router.RouteAsync<string>(Routes.AddControlPhone(), ct);

				if (newControlPhone != null)
				{
					if (Device.RuntimePlatform == Device.iOS) await Task.Delay(300, ct);

					// The number is converted with ToSmsPhoneNumber and put in place of {param};
					// the format has no {ccode}, so IsCCodeRequired is false.
					var command = PrepareCommandViewModel("NEW USER {param}", CreateCommand("NEW USER {param}"), "{param}", newControlPhone.ToSmsPhoneNumber());

					await _commandExecutor.ExecuteAsync(command, CommandTransport.SMS, ct);
				}
			}
			catch (Exception e)
			{
				_log.Error(e.Message);
				_toastPresenter.ShowToast(e.Message);
			}
		}

		public AsyncCommand InitMainPhoneNumberCommand { get; set; }
		private bool CanInitMainPhoneNumber() { return true; }
		private async Task InitMainPhoneNumberAsync(CancellationToken ct)
		{
			// All three commands are built before the device type is checked. The two {ccode}
			// formats get IsCCodeRequired true and plain INIT gets false; the default " " to " "
			// replacement leaves each body as ToViewModel produced it.
			var sms1Command = PrepareCommandViewModel("{ccode}", CreateCommand("{ccode}"), " ", " ");

			var sms2Command = PrepareCommandViewModel("{ccode} INIT", CreateCommand("{ccode} INIT"), " ", " ");

			var smsForBeaconCommand = PrepareCommandViewModel("INIT", CreateCommand("INIT"), " ", " ");

			try
			{
				if (Device.RuntimePlatform == Device.iOS) await Task.Delay(300, ct);

				// A beacon gets the single INIT message, and other devices get two messages in
				// sequence.
				if (IsBeacon)
				{
					await _commandExecutor.ExecuteAsync(smsForBeaconCommand, CommandTransport.SMS, ct);
				}
				else
				{
					var result = await _commandExecutor.ExecuteAsync(sms1Command, CommandTransport.SMS, ct);

					// The second message is sent only if the executor reports the first as
					// successful, and then only after a ten-second wait.
					if (result)
					{
						await Task.Delay(10000, ct).ConfigureAwait(false);
						await _commandExecutor.ExecuteAsync(sms2Command, CommandTransport.SMS, ct);
					}
				}
			}
			catch (Exception e)
			{
				_log.Error(e.Message);
				_toastPresenter.ShowToast(e.Message);
			}
		}

		public AsyncCommand ChangeCcodeCommand { get; set; }
		private bool CanChangeCcode() { return true; }
		private async Task ChangeCcodeAsync(CancellationToken ct)
		{
			try
			{
				var isConfirm = await _userInteraction.ShowConfirmationAsync(Strings.CCodeChangeConfirmationText, Strings.WarningTitle, "OK", "Cancel");

				if (!isConfirm) return;

				// With no stored code the user must first enter the current one, and a blank entry
				// ends the flow before a new code is asked for.
				var ccode = await _ccodeService.GetCcodeAsync().ConfigureAwait(false);

				if (string.IsNullOrWhiteSpace(ccode))
				{
					var enteredCcode = await _router.RouteAsync<string>(Routes.CCode(true, true), ct);

					if (string.IsNullOrWhiteSpace(enteredCcode))
						return;

					await Task.Delay(500, ct);
				}

				// A null new code stops the flow here, and the stored code is left as it was.
				var newCcode = await _router.RouteAsync<string>(Routes.CCode(false, false), ct);

				if (newCcode != null)
				{
					if (Device.RuntimePlatform == Device.iOS) await Task.Delay(300, ct);

					// Only {ccode_new} is substituted here. The {ccode} placeholder stays in the
					// body, and the view model is marked IsCCodeRequired.
					var command = PrepareCommandViewModel("CHANGE C {ccode} {ccode_new}", CreateCommand("CHANGE C {ccode} {ccode_new}"), "{ccode_new}", newCcode);
					var result = await _commandExecutor.ExecuteAsync(command, CommandTransport.SMS, ct);

					// The new code is saved only when the executor reports success, so a failed
					// send keeps the old stored code.
					if (result)
					{
						await _ccodeService.SaveCcodeAsync(newCcode);
					}
				}
			}
			catch (Exception e)
			{
				_log.Error(e.Message);
				_toastPresenter.ShowToast(e.Message);
			}
		}

		public AsyncCommand ResetCcodeCommand { get; set; }
		private bool CanResetCcode() { return true; }
		private async Task ResetCcodeAsync(CancellationToken ct)
		{
			try
			{
				var isConfirm = await _userInteraction.ShowConfirmationAsync(Strings.CCodeResetConfirmationText, Strings.WarningTitle, "OK", "Cancel");

				if (!isConfirm) return;

				// Удаляем запись с C-кодом, что бы при возникновении ошибки мы могли сбросить С-код.
				// Ошибка может возникнуть если C-код уже был сброшен на устройстве, а мы его не сбросили в приложении.
				await _ccodeService.SaveCcodeAsync("");

				// If this returns null, the stored code stays as the empty string saved just
				// above.
				var enteredCcode = await _router.RouteAsync<string>(Routes.CCode(true, false), ct);

				if (enteredCcode != null)
				{
					await _ccodeService.SaveCcodeAsync(enteredCcode);

					_toastPresenter.ShowToast("Предыдущий C-код сброшен. Новый C-код сохранен");
				}
			}
			catch (Exception e)
			{
				_log.Error(e.Message);
				_toastPresenter.ShowToast(e.Message);
			}
		}

		public AsyncCommand GoToAccountSettingsCommand { get; set; }
		private bool CanGoToAccountSettings()
		{
			return true;
		}

		private async Task GoToAccountSettingsAsync(CancellationToken ct)
		{
			await _router.RouteAsync(Routes.AccountSettings(), ct);
		}

		/// <summary>
		/// Worked example: "NEW USER {param}" with value V replaces each "{param}" in SmsBody with
		/// V and sets IsCCodeRequired false. "{ccode} INIT" with the default " " and " " leaves
		/// SmsBody unchanged and sets IsCCodeRequired true. The {ccode} check is an ordinal search
		/// of smsFormat, not of the replaced body.
		/// </summary>
		private CommandViewModel PrepareCommandViewModel(string smsFormat, Command command, string property = " ", string value = " ")
		{
			var vm = command.ToViewModel();

			vm.SmsBody = vm.SmsBody.Replace(property, value);
			vm.IsCCodeRequired = smsFormat.IndexOf("{ccode}", StringComparison.Ordinal) >= 0;
			return vm;
		}

		/// <summary>
		/// Only SmsFormat is set; every other Command member keeps its default.
		/// </summary>
		private Command CreateCommand(string smsFormat)
		{
			var command = new Command()
			{
				SmsFormat = smsFormat
			};

			return command;
		}

		public string AltAuthByPinStatusText
		{
			get => _altAuthByPinStatusText;
			set
			{
				_altAuthByPinStatusText = value;
				OnPropertyChanged(nameof(AltAuthByPinStatusText));
			}
		}

		public string AltAuthByPinStatusDescription
		{
			get => _altAuthByPinStatusDescription;
			set
			{
				_altAuthByPinStatusDescription = value;
				OnPropertyChanged(nameof(AltAuthByPinStatusDescription));
			}
		}

		/// <summary>
		/// The description follows IsAltAuthByPin. The text depends on the sensor: available on an
		/// IsDeviceIPhoneXLike device gives the PIN-and-face text, available on any other device
		/// gives the PIN-and-fingerprint text, and any other availability result gives the PIN-only
		/// text.
		/// </summary>
		private async void UpdateAltAuthProperties()
		{
			AltAuthByPinStatusDescription = _currentUser.IsAltAuthByPin ? Strings.TurnOn : Strings.TurnOff;

			var availabilityResult = await CrossFingerprint.Current.GetAvailabilityAsync();
			AltAuthByPinStatusText = availabilityResult == FingerprintAvailability.Available ?
						DeviceInfoExt.IsDeviceIPhoneXLike ? Strings.AltAuthPinAndFaceText : Strings.AltAuthPinAndFingerprintText
						: Strings.AltAuthPinText;
		}

		public AsyncCommand ChangeAuthByPinStatusCommand { get; set; }
		private bool CanChangeAuthByPinStatus()
		{
			return true;
		}

		private async Task ChangeAuthByPinStatusAsync(CancellationToken ct)
		{
			// Availability selects the dialog texts with the same three-way split that
			// UpdateAltAuthProperties uses.
			var availabilityResult = await CrossFingerprint.Current.GetAvailabilityAsync();
			string confirm;
			string cancel;

			if (availabilityResult == FingerprintAvailability.Available)
			{
				if (DeviceInfoExt.IsDeviceIPhoneXLike)
				{
					confirm = Strings.AltAuthPinAndFaceConfirmation;
					cancel = Strings.AltAuthPinAndFaceText;
				}
				else
				{
					confirm = Strings.AltAuthPinAndFingerprintConfirmation;
					cancel = Strings.AltAuthPinAndFingerprintText;
				}
			}
			else
			{
				confirm = Strings.AltAuthPinConfirmation;
				cancel = Strings.AltAuthPinText;
			}
			

			// Turning the option on needs both the confirmation and a true result from the AltAuth
			// "Registration" route before IsAltAuthByPin is set.
			if (!_currentUser.IsAltAuthByPin)
			{
				var isConfirm = await _userInteraction.ShowConfirmationAsync(confirm, cancel, Strings.OkText, Strings.CancelText);

				if (isConfirm)
				{
					var isSuccess = await _router.RouteAsync<bool>(Routes.AltAuth("Registration"), ct);

					if (isSuccess)
					{
						_currentUser.IsAltAuthByPin = true;
					}
				}
			}
			else
			{
				// When the option is already on, accepting turns it off, and declining opens the
				// registration route again; the flag is not changed on that path, whatever the
				// route returns. The text in cancel goes into the second argument, the slot that
				// holds Strings.WarningTitle in other calls.
				var isConfirm = await _userInteraction.ShowConfirmationAsync(null, cancel, Strings.TurnOffConfirmation, Strings.AltAuthChangePinText);

				if (isConfirm)
				{
					_currentUser.IsAltAuthByPin = false;
				}
				else
				{
					await _router.RouteAsync<bool>(Routes.AltAuth("Registration"), ct);
				}
			}

			// This runs on every path, so the bound texts match the flag after either branch.
			UpdateAltAuthProperties();
		}
	}
}
