/*
 * Collects a new SIM card service order for the SimCardService passed in: a SIM card and a date
 * range. Both dates start at today's midnight, and the card is chosen on a separate selection
 * page. Every change of the dates, object name or number reruns ProcessServiceSpecifics, which
 * recomputes the roaming price estimate or the freeze-limit warning and re-evaluates the send
 * command. Sending builds a single order, opens the returned URL in the external browser for
 * roaming only, and closes the page after a short pause.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Extensions;
using TeltaVia.Extensions;
using TeltaVia.Models.Device;
using TeltaVia.Models.SimCard;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Logging;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.SimCard;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Essentials;

namespace TeltaVia.ViewModels.SimCard
{
    public class SimCardNewOrderPageViewModel : BasePageViewModel
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IToastPresenter _toastPresenter;
        private readonly ISimCardProvider _simCardProvider;
        private readonly IObservableObjectProvider _observableObjectProvider;
        private readonly ICurrentUser _currentUser;

        private SimCardService _currentSimCardService;
        private SimCardData _selectedSimCardData;
        private string _selectedObjectName;
        private string _selectedSimCardNumber;
        private DateTime _startServiceDate;
        private DateTime _endServiceDate;
        private bool _showRoamingEstimation;
        private bool _showFreezeWarning;
        private int _roamingPrice;
        private string _roamingWarning;
        private string _roamingPriceText;
        /// <summary>
        /// Largest allowed freeze span in days, taken from the service's maxFreezeInDays parameter
        /// for display.
        /// </summary>
        private int _freezeLimitInDays;
        private bool _sendSimCardOrderWaiting;

        public SimCardNewOrderPageViewModel(
            IViewModelPresenter viewModelPresenter,
            IToastPresenter toastPresenter,
            ISimCardProvider simCardProvider,
            IObservableObjectProvider observableObjectProvider,
            ICurrentUser currentUser)
        {
            _viewModelPresenter = viewModelPresenter;
            _toastPresenter = toastPresenter;
            _simCardProvider = simCardProvider;
            _observableObjectProvider = observableObjectProvider;
            _currentUser = currentUser;

            SelectSimCardCommand = new AsyncCommand(SelectSimCardAsync, CanSelectSimCard);
            SendSimCardOrderCommand = new AsyncCommand(SendSimCardOrderAsync, CanSendSimCardOrder);
        }

        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            // The service must be the first navigation parameter; without it nothing is set up and
            // base initialization is skipped.
            var simCardService = parameters.Any() ? parameters.GetValue(0) as SimCardService : null;
            if (simCardService == null)
            {
                return;
            }

            CurrentSimCardService = simCardService;

            var time = DateTime.Now;
            // Both dates start at today with the time cut off, so the range is empty. The order is
            // not ready until the end date is moved past the start.
            StartServiceDate = new DateTime(time.Year, time.Month, time.Day);
            EndServiceDate = new DateTime(time.Year, time.Month, time.Day);

            await InitializeSimCardData(ct);
            // The handler is attached only after the initial dates and placeholder name are set,
            // so those first assignments do not run ProcessServiceSpecifics before a card is
            // chosen.
            PropertyChanged += OnPropertyChanged;
            await base.InitializeAsync(ct, parameters);
        }

        /// <summary>
        /// Returns early without setting the placeholder name when the user has no SIM cards or no
        /// observable objects. A card is matched only when a device phone for the current user
        /// equals the card number in API format. Exact repeats by number, code, finish date and
        /// tariff are not added again.
        /// </summary>
        private async Task InitializeSimCardData(CancellationToken ct)
        {
            var simCardDataArray = await _simCardProvider.GetCurrentUserSimCardDataAsync(ct);
            if (simCardDataArray == null || simCardDataArray.Length == 0)
            {
                return;
            }

            var extendedObjects = await _observableObjectProvider.GetObservableObjectsCachedAsync(ct);
            if (extendedObjects == null || extendedObjects.Length == 0)
            {
                return;
            }

            var filteredSimCardDataList = new List<SimCardData>();
            foreach (var simCardData in simCardDataArray)
            {
                if (simCardData == null)
                {
                    continue;
                }

                ExtendedObject associatedExtendedObject = null;

                foreach (var extendedObject in extendedObjects)
                {
                    foreach (var device in extendedObject.Devices)
                    {
                        if (device?.GetDevicePhone(_currentUser.UserId)?.Equals(simCardData.Number?.ToApiPhoneNumber()) == true)
                        {
                            associatedExtendedObject = extendedObject;
                        }
                    }
                }

                if (associatedExtendedObject == null)
                {
                    continue;
                }

                var findData = filteredSimCardDataList.FirstOrDefault(d => d.Number.Equals(simCardData.Number) &&
                    d.Code.Equals(simCardData.Code) &&
                    d.FinishDate.Equals(simCardData.FinishDate) &&
                    d.Tariff.Equals(simCardData.Tariff));

                if (findData == null)
                {
                    filteredSimCardDataList.Add(simCardData);
                }
            }

            // Placeholder prompt to choose a SIM card, which fills SelectedObjectName until a card
            // is picked.
            SelectedObjectName = "Выберите SIM-карту";
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the four order inputs trigger a recompute. Properties set inside
            // ProcessServiceSpecifics are not listed, so the recompute does not re-enter itself.
            switch (e.PropertyName)
            {
                case nameof(StartServiceDate):
                case nameof(EndServiceDate):
                case nameof(SelectedObjectName):
                case nameof(SelectedSimCardNumber):
                {
                    ProcessServiceSpecifics();
                    SendSimCardOrderCommand.ChangeCanExecute();
                    break;
                }
            }
        }

        /// <summary>
        /// All checks must hold: a picked card, a non-blank object name and number, an end date
        /// strictly after the start, and no freeze warning.
        /// </summary>
        private bool IsReadyForOrder()
        {
            return SelectedSimCardData != null &&
                !string.IsNullOrWhiteSpace(SelectedObjectName) &&
                !string.IsNullOrWhiteSpace(SelectedSimCardNumber) &&
                EndServiceDate > StartServiceDate &&
                !ShowFreezeWarning;
        }

        private void ProcessServiceSpecifics()
        {
            // Both flags are cleared first so stale estimates disappear when inputs become
            // incomplete. This also lets the freeze-warning check in IsReadyForOrder pass during
            // this run.
            ShowFreezeWarning = false;
            ShowRoamingEstimation = false;

            if (!IsReadyForOrder())
            {
                return;
            }

            if (CurrentSimCardService.ServiceType == "roaming")
            {
                // Parameters are strings; if the daily rate is missing or not an integer, no
                // estimate is shown.
                if (!int.TryParse(CurrentSimCardService.Parameters.GetValueOrDefault("roamingRatePerDay"), out var dailyRate))
                {
                    return;
                }

                // The count includes both end days. From the 1st to the 3rd gives 2 days plus 1,
                // so 3 days, and at a rate of 100 the price is 300.
                var spent = (EndServiceDate - StartServiceDate).Add(TimeSpan.FromDays(1));
                RoamingPrice = spent.Days * dailyRate;

                var roamingWarning = CurrentSimCardService.Parameters.GetValueOrDefault("roamingWarningText");
                RoamingWarning = roamingWarning;

                var roamingPrice = CurrentSimCardService.Parameters.GetValueOrDefault("roamingPriceText");
                RoamingPriceText = roamingPrice;

                ShowRoamingEstimation = true;
            }

            if (CurrentSimCardService.ServiceType == "freeze")
            {
                // A missing or non-numeric limit leaves the warning off, so the order stays
                // sendable.
                if (!int.TryParse(CurrentSimCardService.Parameters.GetValueOrDefault("maxFreezeInDays"), out var maxFreezeInDays))
                {
                    return;
                }

                FreezeLimitInDays = maxFreezeInDays;

                // Unlike roaming, this span excludes the extra day. With a limit of 30, the 1st to
                // the 31st gives 30 and passes, while one more day gives 31 and sets the warning,
                // which blocks sending.
                var spent = (EndServiceDate - StartServiceDate).Days;
                if (spent > maxFreezeInDays)
                {
                    ShowFreezeWarning = true;
                }
            }
        }

        public SimCardService CurrentSimCardService
        {
            get => _currentSimCardService;
            set
            {
                _currentSimCardService = value;
                OnPropertyChanged();
            }
        }

        public SimCardData SelectedSimCardData
        {
            get => _selectedSimCardData;
            set
            {
                _selectedSimCardData = value;
                OnPropertyChanged();
            }
        }

        public string SelectedObjectName
        {
            get => _selectedObjectName;
            set
            {
                _selectedObjectName = value;
                OnPropertyChanged();
            }
        }

        public string SelectedSimCardNumber
        {
            get => _selectedSimCardNumber;
            set
            {
                _selectedSimCardNumber = value;
                OnPropertyChanged();
            }
        }

        public DateTime StartServiceDate
        {
            get => _startServiceDate;
            set
            {
                _startServiceDate = value;
                OnPropertyChanged();
            }
        }

        public DateTime EndServiceDate
        {
            get => _endServiceDate;
            set
            {
                _endServiceDate = value;
                OnPropertyChanged();
            }
        }

        public bool ShowRoamingEstimation
        {
            get => _showRoamingEstimation;
            set
            {
                _showRoamingEstimation = value;
                OnPropertyChanged();
            }
        }

        public bool ShowFreezeWarning
        {
            get => _showFreezeWarning;
            set
            {
                _showFreezeWarning = value;
                OnPropertyChanged();
            }
        }

        public int RoamingPrice
        {
            get => _roamingPrice;
            set
            {
                _roamingPrice = value;
                OnPropertyChanged();
            }
        }

        public string RoamingWarning
        {
            get => _roamingWarning;
            set
            {
                _roamingWarning = value;
                OnPropertyChanged();
            }
        }

        public string RoamingPriceText
        {
            get => _roamingPriceText;
            set
            {
                _roamingPriceText = value;
                OnPropertyChanged();
            }
        }

        public int FreezeLimitInDays
        {
            get => _freezeLimitInDays;
            set
            {
                _freezeLimitInDays = value;
                OnPropertyChanged();
            }
        }

        public bool SendSimCardOrderWaiting
        {
            get => _sendSimCardOrderWaiting;
            set
            {
                _sendSimCardOrderWaiting = value;
                OnPropertyChanged();
            }
        }

        public AsyncCommand SelectSimCardCommand { get; set; }

        private bool CanSelectSimCard()
        {
            return true;
        }

        private async Task SelectSimCardAsync(CancellationToken ct)
        {
            try
            {
                // Opens the selection page with the current card and waits for its result; a null
                // result leaves the current choice unchanged.
                var selectedSimCardData = await _viewModelPresenter.OpenViewModelAsync<SimCardData>(typeof(SimCardSelectionPageViewModel), ct, SelectedSimCardData);
                if (selectedSimCardData != null)
                {
                    // The card is set first so the recomputes triggered by the name and number
                    // setters see it. The number is set last, so the final recompute has all three
                    // values in place.
                    SelectedSimCardData = selectedSimCardData;
                    SelectedObjectName = selectedSimCardData.ExtendedObject.Name;
                    SelectedSimCardNumber = selectedSimCardData.Number;
                }
            }
            catch (Exception e)
            {
                _log.Error(this, e);
                _toastPresenter.ShowToast(e.Message);
            }
        }

        public AsyncCommand SendSimCardOrderCommand { get; set; }

        /// <summary>
        /// Reads the current flags, which is why OnPropertyChanged calls ChangeCanExecute after
        /// every recompute.
        /// </summary>
        private bool CanSendSimCardOrder()
        {
            return IsReadyForOrder() && !ShowFreezeWarning;
        }

        private async Task SendSimCardOrderAsync(CancellationToken ct)
        {
            try
            {
                SendSimCardOrderWaiting = true;

                // The number goes in API phone format and the dates as Unix timestamps.
                var simCardOrder = new SimCardOrder
                {
                    ServiceType = CurrentSimCardService.ServiceType,
                    Number = SelectedSimCardNumber.ToApiPhoneNumber(),
                    StartServiceDate = StartServiceDate.ToUnixTimestamp(),
                    EndServiceDate = EndServiceDate.ToUnixTimestamp()
                };

                var url = await _simCardProvider.UpdateSimCardOrderAsync(new[] { simCardOrder }, ct);
                // Only roaming orders open the returned URL in the external browser; other service
                // types just send the order.
                if (CurrentSimCardService.ServiceType == "roaming")
                {
                    await Browser.OpenAsync(url, BrowserLaunchMode.External);
                }

                // After a one-second pause that honors cancellation, the page closes with true as
                // its result. On any failure the error is logged and toasted and the page stays
                // open. The waiting flag is cleared either way.
                await Task.Delay(1000, ct);
                await _viewModelPresenter.CloseViewModelAsync(this, true);
            }
            catch (Exception e)
            {
                _log.Error(this, e);
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                SendSimCardOrderWaiting = false;
            }
        }
    }
}
