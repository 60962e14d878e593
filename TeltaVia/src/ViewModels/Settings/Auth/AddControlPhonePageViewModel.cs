/*
 * Lets the user type or pick a phone number and hands it back to the page's opener through
 * ResultSource. OK completes the result with the current PhoneNumber, and cancel marks the result
 * canceled; each then closes the page through the presenter. Picking from contacts fills
 * PhoneNumber after converting it with ToApiPhoneNumber, and asks the user to choose when the
 * contact has several numbers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Extensions;
using TeltaVia.Extensions;
using TeltaVia.Helpers;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.ContactPicker;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;

namespace TeltaVia.ViewModels.Settings.Auth
{
	public class AddControlPhonePageViewModel : BaseViewModel, IResultPageViewModel<string>
	{
		private readonly IViewModelPresenter _viewModelPresenter;
		private readonly IContact _contact;
		private readonly IUserInteraction _userInteraction;
		private readonly IToastPresenter _toastPresenter;

		private string _phoneNumber;

		/// <summary>
		/// OkAsync completes this with the number, or CancelAsync completes it as canceled; the
		/// opener reads the outcome from it.
		/// </summary>
		public AsyncResultSource<string> ResultSource { get; } = new AsyncResultSource<string>();

		public AddControlPhonePageViewModel(
			IViewModelPresenter viewModelPresenter,
			IContact contact,
			IUserInteraction userInteraction,
			IToastPresenter toastPresenter)
		{
			_viewModelPresenter = viewModelPresenter;
			_contact = contact;
			_userInteraction = userInteraction;
			_toastPresenter = toastPresenter;

			OkCommand = new AsyncCommand(OkAsync);
			CancelCommand = new AsyncCommand(CancelAsync);
			SelectFromContactsCommand = new AsyncCommand(SelectFromContactsAsync);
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

		public AsyncCommand OkCommand { get; set; }
		private async Task OkAsync(CancellationToken ct)
		{
			// Nothing is checked here, so a null or empty PhoneNumber is passed on as the result.
			ResultSource.SetResult(PhoneNumber);
			await _viewModelPresenter.CloseViewModelAsync(this);
		}

		public AsyncCommand CancelCommand { get; set; }
		private async Task CancelAsync(CancellationToken ct)
		{
			ResultSource.SetCanceled();
			await _viewModelPresenter.CloseViewModelAsync(this);
		}

		public AsyncCommand SelectFromContactsCommand { get; set; }
		private async Task SelectFromContactsAsync(CancellationToken ct)
		{
			// A null or empty list returns at once and leaves PhoneNumber as it was.
			var phoneNumbers = await _contact.PickContactPhoneNumbersAsync();

			if (phoneNumbers == null || phoneNumbers.Count == 0)
			{
				return;
			}

			if (phoneNumbers.Count == 1)
			{
				var phoneNumber = phoneNumbers.FirstOrDefault();

				if (!string.IsNullOrEmpty(phoneNumber))
				{
					PhoneNumber = phoneNumber.ToApiPhoneNumber();
				}
			}
			else
			{
				try
				{
					// The sheet lists the numbers unconverted, and only the chosen one goes
					// through ToApiPhoneNumber; a null or empty choice leaves PhoneNumber
					// unchanged.
					var selectedPhoneNumber = await _userInteraction.DisplayActionSheetAsync(
						Strings.ChoosePhoneNumber,
						Strings.CancelText,
						null,
						phoneNumbers.ToArray());

					if (!string.IsNullOrEmpty(selectedPhoneNumber))
					{
						PhoneNumber = selectedPhoneNumber.ToApiPhoneNumber();
					}
				}
				catch
				{
					// Only the several-number path is guarded, so a failure while choosing shows a
					// toast instead of propagating.
					_toastPresenter.ShowToast("Не удалось выбрать номер телефона");
				}
			}
		}
	}
}
