/*
 * Lets the user pick SIM cards for the SimCardService passed in and submits one-year prolongation
 * orders for them. InitializeAsync fetches the current user's SIM card data and matches each card
 * to an observable object through a device whose phone equals the card number. It then groups the
 * cards by object for display. Each grouped card's PropertyChanged is hooked, so toggling
 * IsSelected recomputes IsAnySelected and re-evaluates ProlongationCommand. The command builds one
 * order per selected card, sends them together and opens the returned URL in the external browser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
using Xamarin.Forms;

namespace TeltaVia.ViewModels.SimCard
{
    public class ProlongationPageViewModel : BasePageViewModel
    {
        private readonly IToastPresenter _toastPresenter;
        private readonly ISimCardProvider _simCardProvider;
        private readonly IObservableObjectProvider _observableObjectProvider;
        private readonly ICurrentUser _currentUser;
        private readonly IUserInteraction _userInteraction;

        /// <summary>
        /// Raw result of the last SIM card fetch. The groups hold references to these same
        /// instances, so selection flags set through the groups are read back from here when
        /// ordering.
        /// </summary>
        private SimCardData[] _simCardDataArray;
        private bool _isLoading;
        private SimCardService _currentSimCardService;
        /// <summary>
        /// Starts as an empty collection, so bindings and the HasAnyTariffs check see zero groups
        /// rather than null when loading yields nothing.
        /// </summary>
        private ObservableCollection<SimCardDataGroup> _simCardDataGroupCollection = new ObservableCollection<SimCardDataGroup>();
        private bool _hasAnyTariffs;
        private bool _isAnySelected;

        public ProlongationPageViewModel(IToastPresenter toastPresenter,
            ISimCardProvider simCardProvider,
            IObservableObjectProvider observableObjectProvider,
            ICurrentUser currentUser,
            IUserInteraction userInteraction)
        {
            _toastPresenter = toastPresenter;
            _simCardProvider = simCardProvider;
            _observableObjectProvider = observableObjectProvider;
            _currentUser = currentUser;
            _userInteraction = userInteraction;

            // CanProlongation only reads IsAnySelected, so UpdateIsSelected must call
            // ChangeCanExecute after each selection change for the button state to follow.
            ProlongationCommand = new AsyncCommand(ProlongationAsync, CanProlongation);
        }

        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            // The service must arrive as the first navigation parameter; without it the method
            // returns early and base initialization is skipped too.
            var simCardService = parameters.Any() ? parameters.GetValue(0) as SimCardService : null;
            if (simCardService == null)
            {
                return;
            }

            CurrentSimCardService = simCardService;
            InternalTitle = CurrentSimCardService.Title;
            try
            {
                IsLoading = true;
                _simCardDataArray = await _simCardProvider.GetCurrentUserSimCardDataAsync(ct);
                var simCardDataGroupCollection = await PrepareSimCardDataGroupCollectionAsync(_simCardDataArray, ct);
                if (simCardDataGroupCollection != null)
                {
                    SimCardDataGroupCollection = new ObservableCollection<SimCardDataGroup>(simCardDataGroupCollection);
                }
            }
            catch (Exception e)
            {
                // A failure in fetching or grouping is logged and shown as a toast, and the
                // collection keeps its previous value (empty on first load).
                _log.Error(this, e);
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsLoading = false;
                // Runs after success or failure, so the empty-state flag matches whatever
                // collection is in place once loading ends.
                HasAnyTariffs = SimCardDataGroupCollection != null && SimCardDataGroupCollection.Count > 0;
            }

            await base.InitializeAsync(ct, parameters);
        }

        /// <summary>
        /// Returns null when there are no cards or no observable objects; InitializeAsync then
        /// keeps the existing collection. Cards with no matching device are dropped. A card equal
        /// to one already in its group in number, code, finish date and tariff is skipped without
        /// being subscribed.
        /// </summary>
        private async Task<ObservableCollection<SimCardDataGroup>> PrepareSimCardDataGroupCollectionAsync(SimCardData[] simCardDataArray, CancellationToken ct)
        {
            if (simCardDataArray == null || simCardDataArray.Length == 0)
            {
                return null;
            }

            var extendedObjects = await _observableObjectProvider.GetObservableObjectsCachedAsync(ct);
            if (extendedObjects == null || extendedObjects.Length == 0)
            {
                return null;
            }

            var simCardDataGroupCollection = new ObservableCollection<SimCardDataGroup>();
            foreach (var simCardData in simCardDataArray)
            {
                if (simCardData == null)
                {
                    continue;
                }

                ExtendedObject associatedExtendedObject = null;

                // Every device of every object is checked without breaking out. If several devices
                // match, the last one scanned decides both the group and the
                // IsNotHiddenPhoneNumber flag.
                foreach (var extendedObject in extendedObjects)
                {
                    foreach (var device in extendedObject.Devices)
                    {
                        if (device?.GetDevicePhone(_currentUser.UserId)?.Equals(simCardData.Number?.ToApiPhoneNumber()) == true)
                        {
                            associatedExtendedObject = extendedObject;
                            simCardData.IsNotHiddenPhoneNumber = device.CheckIsNotHiddenPhoneNumber();
                        }
                    }
                }

                if (associatedExtendedObject == null)
                {
                    continue;
                }

                // Groups are keyed by object Id. Two cards matching devices on the same object
                // share one group, while a card on another object starts a new group.
                var simCardDataGroup = simCardDataGroupCollection.FirstOrDefault(group => group.ExtendedObject.Id.Equals(associatedExtendedObject.Id));
                if (simCardDataGroup == null)
                {
                    simCardDataGroup = new SimCardDataGroup { ExtendedObject = associatedExtendedObject };

                    // The card is linked to its object and subscribed before being added, so every
                    // card shown in a group reports IsSelected changes.
                    simCardData.ExtendedObject = associatedExtendedObject;
                    simCardData.PropertyChanged += SimCardDataOnPropertyChanged;

                    simCardDataGroup.Add(simCardData);
                    simCardDataGroupCollection.Add(simCardDataGroup);
                }
                else
                {
                    var findData = simCardDataGroup.FirstOrDefault(d => d.Number.Equals(simCardData.Number) &&
                        d.Code.Equals(simCardData.Code) &&
                        d.FinishDate.Equals(simCardData.FinishDate) &&
                        d.Tariff.Equals(simCardData.Tariff));

                    if (findData == null)
                    {
                        simCardData.ExtendedObject = associatedExtendedObject;
                        simCardData.PropertyChanged += SimCardDataOnPropertyChanged;
                        simCardDataGroup.Add(simCardData);
                    }
                }
            }

            return simCardDataGroupCollection;
        }

        private void SimCardDataOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals(nameof(SimCardData.IsSelected)))
            {
                return;
            }

            if (!(sender is SimCardData))
            {
                return;
            }

            UpdateIsSelected();
        }

        private void UpdateIsSelected()
        {
            // Scans every card in every group, so deselecting one card keeps the flag true while
            // any other card stays selected.
            IsAnySelected = SimCardDataGroupCollection.Any(simCardDataGroup => simCardDataGroup.Any(simCardData => simCardData.IsSelected));
            ProlongationCommand.ChangeCanExecute();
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

        public SimCardService CurrentSimCardService
        {
            get => _currentSimCardService;
            set
            {
                _currentSimCardService = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SimCardDataGroup> SimCardDataGroupCollection
        {
            get => _simCardDataGroupCollection;
            set
            {
                _simCardDataGroupCollection = value;
                OnPropertyChanged();
            }
        }

        public bool HasAnyTariffs
        {
            get => _hasAnyTariffs;
            set
            {
                _hasAnyTariffs = value;
                OnPropertyChanged();
            }
        }

        public bool IsAnySelected
        {
            get => _isAnySelected;
            set
            {
                _isAnySelected = value;
                OnPropertyChanged();
            }
        }

        public AsyncCommand ProlongationCommand { get; set; }

        private bool CanProlongation()
        {
            return IsAnySelected;
        }

        private async Task ProlongationAsync(CancellationToken ct)
        {
            HapticFeedback.Perform(HapticFeedbackType.LongPress);
            // Without connectivity the user gets an alert and nothing is sent. The guards below
            // stop silently when no groups loaded or nothing is selected.
            if (!HasInternetConnection)
            {
                await _userInteraction.ShowAlertAsync(Strings.NoInternetConnectionText, Strings.WarningTitle, "OK");
                return;
            }

            if (!HasAnyTariffs)
            {
                return;
            }

            if (!IsAnySelected)
            {
                return;
            }

            var simCardDataList = _simCardDataArray
                .Where(simCardData => simCardData.IsSelected)
                .ToList();

            if (simCardDataList.Count == 0)
            {
                return;
            }

            var simCardOrderList = new List<SimCardOrder>();
            foreach (var simCardData in simCardDataList)
            {
                // Each selected card becomes a one-year prolongation order built from its
                // API-format number and its current finish date.
                var simCardOrder = _simCardProvider.ProlongateForOneYearSimCardOrder(simCardData.Number.ToApiPhoneNumber(), simCardData.FinishDate);
                simCardOrderList.Add(simCardOrder);
            }

            // If the provider returns null for any card, the whole batch is abandoned with a
            // logged error and a toast, so no partial order is sent.
            if (simCardOrderList.Any(simCardOrder => simCardOrder == null))
            {
                _log.Error("Данные по тарифу некорректны. Обратитесь в техническую поддержку.");
                _toastPresenter.ShowToast("Данные по тарифу некорректны. Обратитесь в техническую поддержку.");
                return;
            }

            try
            {
                IsLoading = true;
                // All orders go in one request, and the returned URL is opened externally.
                // IsLoading covers both steps and is cleared even on failure.
                var url = await _simCardProvider.UpdateSimCardOrderAsync(simCardOrderList.ToArray(), ct);
                await Browser.OpenAsync(url, BrowserLaunchMode.External);
            }
            catch (Exception e)
            {
                _log.Error(e.Message);
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}
