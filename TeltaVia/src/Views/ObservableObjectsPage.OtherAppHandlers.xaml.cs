/*
 * Page code-behind that listens for two app-wide messages while the page is visible. One message
 * opens a popup that builds an object from a device name, validates it and adds it to the view
 * model's list. The other parses an index from the message, sets the view model busy and navigates
 * to a statistics page with that index and entry. Subscriptions start in OnAppearing and end in
 * OnDisappearing, so the handlers fire only while the page is shown.
 */
namespace TeltaVia.Views
{
	using Common;
	using Elm.Utility;
	using Helpers;
	using Microsoft.AppCenter.Analytics;
	using Newtonsoft.Json;
	using Plugin.BLE;
	using Plugin.BLE.Abstractions;
	using Plugin.BLE.Abstractions.EventArgs;
	using Plugin.BLE.Abstractions.Exceptions;
	using Rg.Plugins.Popup.Extensions;
	using System;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Threading.Tasks;
	using Teltavia.Api;
	using Teltavia.Api.Constants;
	using Teltavia.Api.Models;
	using TeltaVia.Exceptions;
	using TeltaVia.Validations;
	using TeltaVia.ViewModels;
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ObservableObjectsPage : BaseContentPage<ObservableObjectsPageViewModel>
	{
		/// <summary>
		/// Counts appearances in non-production builds and names and numbers each sample entry, so
		/// the third appearance adds "Trial #3" with ObjectId 3.
		/// </summary>
		private int _trials = 0;
		private ToSupportPopup _toSupportPopup;

		public ObservableObjectsPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			if (!ResourceHelper.Instance.IsProductionBuild)
			{
				_trials += 1;
				ViewModel.AllObjects.Add(new ObjectOrDeviceViewModel
				{
					ObjectModel = new UserObjectSummaryModel
					{
						DisplayText = $"Trial #{_trials}",
						SummaryStatistics = new SummaryStatisticsModel
						{
							DayCounter = 1,
							MonthCounter = 2,
							TodayCounter = 3,
							WeekCounter = 4,
							YearCounter = 5
						}
					},
					ObjectId = _trials,
					ObjectName = $"Trial #{_trials}"
				});
			}


			MessagingCenter.Subscribe<Application, string>(this, AppConstants.KeyRegisterDeviceToObjectDidPress, onRegisterDeviceToObjectDidPress);
			MessagingCenter.Subscribe<Application, string>(this, AppConstants.KeyGoToDeviceStatisticsDidPress, onGoToDeviceStatisticsDidPress);

			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			MessagingCenter.Unsubscribe<Application, string>(this, AppConstants.KeyRegisterDeviceToObjectDidPress);
			MessagingCenter.Unsubscribe<Application, string>(this, AppConstants.KeyGoToDeviceStatisticsDidPress);

			base.OnDisappearing();
		}

		void onRegisterDeviceToObjectDidPress(Application sender, string value)
		{
			Navigation.PushPopupAsync(
				new RegisterDeviceToObjectPopup(
					(deviceName) =>
					{
						// The name follows the current device total, so with 2 devices the new
						// object becomes "Object 3".
						var newObject = new ObjectOrDeviceModel
						{
							DeviceName = deviceName,
							ObjectName = $"Object {ViewModel.TotalDevices + 1}"
						};

						// A non-null result means validation failed; the error is shown and
						// nothing is added.
						var result = newObject.ValidateModelWithResult(new ObjectOrDeviceModelValidation());
						if (result != null)
						{
							PresentError(result);
						}
						else
						{
							ViewModel.AllObjects.Add(new ObjectOrDeviceViewModel
							{
								ObjectModel = newObject,
								ObjectName = newObject.ObjectName
							});
						}
					}));
		}

		async void onGoToDeviceStatisticsDidPress(Application sender, string value)
		{
			// The message value must be the decimal index of an AllObjects entry; int.Parse throws
			// on non-numeric text.
			var objectIndex = int.Parse(value);
			var parentValues = new object[] { objectIndex, ViewModel.AllObjects[objectIndex] };

			ViewModel.IsBusy = true;

			await Task.Delay(500);

			ViewModel.NavigationService.NavigateToAsync<AddDeviceToObjectPageViewModel>(
					new NavigationParameters(parentValues))
				.ContinueWith(response =>
				{
					// The continuation may run off the UI thread, so IsBusy is reset on the main
					// thread, whether or not navigation failed.
					MainThread.BeginInvokeOnMainThread(() => ViewModel.IsBusy = false);

					Analytics.TrackEvent("Device stats");
				});
		}

		void OnAddObject(object sender, System.EventArgs e)
		{
			// The popup is built on the first press and reused afterwards.
			if (_toSupportPopup == null)
			{
				_toSupportPopup = new ToSupportPopup(
					Resx.AppStr.AlertTitlePhysicalInterfacePromptForObjectAddition,
					Resx.AppStr.AlertContentPhysicalInterfacePromptForObjectAddition);
			}

			Navigation.PushPopupAsync(_toSupportPopup);
		}
	}
}
