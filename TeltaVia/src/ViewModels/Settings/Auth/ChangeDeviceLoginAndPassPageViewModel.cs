/*
 * Collects a device password change and returns true through ResultSource once the server call
 * succeeds. OkAsync validates the inputs, builds a ChangeDevicePasswordMethod.Request from them
 * and the active device, and sends it through the observable object provider. The page closes only
 * on success, and CancelAsync marks the result canceled and closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Extensions;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Settings.Auth
{
	public class ChangeDeviceLoginAndPassPageViewModel : BaseViewModel, IResultPageViewModel<bool>
	{
		private readonly IToastPresenter _toastPresenter;
		private readonly IObservableObjectProvider _observableObjectProvider;
		private readonly IViewModelPresenter _viewModelPresenter;
		private readonly IActiveDevice _activeDevice;

		private string _oldPassword;
		private string _newPassword;
		private string _confirmNewPassword;
		private bool _isLoading;
		private bool _isLocalChange;

		public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

		/// <summary>
		/// isLocalChange is fixed for each page instance and relaxes validation: a local change
		/// needs neither the old password nor the confirmation.
		/// </summary>
		public ChangeDeviceLoginAndPassPageViewModel(
			IToastPresenter toastPresenter,
			IObservableObjectProvider observableObjectProvider,
			IViewModelPresenter viewModelPresenter,
			IActiveDevice activeDevice,
			bool isLocalChange)
		{
			_toastPresenter = toastPresenter;
			_observableObjectProvider = observableObjectProvider;
			_viewModelPresenter = viewModelPresenter;
			_activeDevice = activeDevice;

			IsLocalChange = isLocalChange;

			OkCommand = new AsyncCommand(OkAsync);
			CancelCommand = new AsyncCommand(CancelAsync);
		}

		public string OldPassword
		{
			get => _oldPassword;
			set
			{
				_oldPassword = value;
				OnPropertyChanged(nameof(OldPassword));
			}
		}

		public string NewPassword
		{
			get => _newPassword;
			set
			{
				_newPassword = value;
				OnPropertyChanged(nameof(NewPassword));
			}
		}

		public string ConfirmNewPassword
		{
			get => _confirmNewPassword;
			set
			{
				_confirmNewPassword = value;
				OnPropertyChanged(nameof(ConfirmNewPassword));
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

		public bool IsLocalChange
		{
			get => _isLocalChange;
			set
			{
				_isLocalChange = value;
				OnPropertyChanged(nameof(IsLocalChange));
			}
		}

		public AsyncCommand OkCommand { get; set; }
		private async Task OkAsync(CancellationToken ct)
		{
			// Worked example: with IsLocalChange true, an empty OldPassword and a NewPassword of
			// "abc" pass every check, whatever ConfirmNewPassword holds. With IsLocalChange false,
			// all three fields are checked.
			if (!IsLocalChange && String.IsNullOrEmpty(OldPassword))
			{
				_toastPresenter.ShowToast("Не заполнены обязательные поля");
				return;
			}

			if (String.IsNullOrEmpty(NewPassword))
			{
				_toastPresenter.ShowToast("Не заполнены обязательные поля");
				return;
			}

			// NewPassword is known to be non-empty here. A null ConfirmNewPassword makes Equals
			// false and shows the mismatch toast, and the comparison is ordinal and
			// case-sensitive.
			if (!IsLocalChange && !NewPassword.Equals(ConfirmNewPassword))
			{
				_toastPresenter.ShowToast("Пароли не совпадают");
				return;
			}

			try
			{
				IsLoading = true;
				var parameters = new ChangeDevicePasswordMethod.Request()
				{
					OldPassword = OldPassword,
					Password = NewPassword,
					ProviderAccountId = _activeDevice.ProviderAccountId,
					IsLocal = _isLocalChange
				};
				await _observableObjectProvider.ChangePassword(parameters, ct);

				// The result is set before the page closes. On failure neither happens, so the
				// page stays open with its input and shows the error; the finally block resets
				// IsLoading either way.
				ResultSource.SetResult(true);
				await _viewModelPresenter.CloseViewModelAsync(this);
			}
			catch (Exception e)
			{
				_log.Error($"Change password error: Id = {_activeDevice.DeviceId}, Error message: { e.Message }.");
				_toastPresenter.ShowToast(e.Message);
			}
			finally
			{
				IsLoading = false;
			}
		}

		public AsyncCommand CancelCommand { get; set; }
		private async Task CancelAsync(CancellationToken ct)
		{
			ResultSource.SetCanceled();
			await _viewModelPresenter.CloseViewModelAsync(this);
		}
	}
}
