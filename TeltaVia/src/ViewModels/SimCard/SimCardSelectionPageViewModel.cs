/*
 * Lets the user pick one SIM card from the current user's cards, grouped by the observable object
 * whose device uses the card's phone number, and returns the choice through ResultSource.
 * Initialization loads and groups the cards, then preselects the card whose number matches the
 * optional first parameter. A selection arrives either through SelectionChangedCommand or through
 * a card's own IsSelected change; both paths call UpdateSelection, which clears every card and
 * marks one, and then UpdateIsSelected, which recomputes IsAnySelected and refreshes OkCommand.
 * The shared flag _blockSimCardDataOnPropertyChanged stops the card handler from reacting to
 * UpdateSelection's own writes. Ok returns SelectedSimCardData, Cancel returns null, and both
 * close the page.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Extensions;
using TeltaVia.Extensions;
using TeltaVia.Helpers;
using TeltaVia.Models.Device;
using TeltaVia.Models.SimCard;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Logging;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.SimCard;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.SimCard
{
    public class SimCardSelectionPageViewModel : PageViewModel, IResultPageViewModel<SimCardData>
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IToastPresenter _toastPresenter;
        private readonly ISimCardProvider _simCardProvider;
        private readonly IObservableObjectProvider _observableObjectProvider;
        private readonly ICurrentUser _currentUser;

        /// <summary>
        /// True only while UpdateSelection runs; each IsSelected write raises PropertyChanged, and
        /// without this flag the handler would call UpdateSelection again from inside itself.
        /// </summary>
        private bool _blockSimCardDataOnPropertyChanged;
        private SimCardData[] _simCardDataArray;

        private bool _isLoading;
        private ObservableCollection<SimCardDataGroup> _simCardDataGroupCollection = new ObservableCollection<SimCardDataGroup>();
        private SimCardData _selectedSimCardData;
        private bool _isAnySelected;

        public AsyncResultSource<SimCardData> ResultSource { get; } = new AsyncResultSource<SimCardData>();

        public SimCardSelectionPageViewModel(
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

            OkCommand = new AsyncCommand(OkAsync, CanOk);
            CancelCommand = new AsyncCommand(CancelAsync, CanCancel);
            SelectionChangedCommand = new AsyncCommand<SimCardData>(SelectionChangedAsync, CanSelectionChanged);
        }

        #region -- Private helpers --

        /// <summary>
        /// The result is set before the page closes, so whoever awaits ResultSource gets the value
        /// as the page goes away.
        /// </summary>
        private async Task DoAsyncResult(SimCardData result)
        {
            ResultSource.SetResult(result);
            await _viewModelPresenter.CloseViewModelAsync(this, true);
        }

        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            try
            {
                // Any exception in loading or grouping is caught below: it is logged and shown as
                // a toast, and the collection keeps its previous contents, which are empty on
                // first use.
                IsLoading = true;
                _simCardDataArray = await _simCardProvider.GetCurrentUserSimCardDataAsync(ct);

                var simCardDataGroupCollection = await PrepareSimCardDataGroupCollectionAsync(_simCardDataArray, ct);
                // The helper returns null when there are no cards or no observable objects; in
                // that case the empty initial collection stays bound.
                if (simCardDataGroupCollection != null)
                {
                    SimCardDataGroupCollection =
                        new ObservableCollection<SimCardDataGroup>(simCardDataGroupCollection);
                }
            }
            catch (Exception ex)
            {
                _log.Error(this, ex);
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                IsLoading = false;
            }

            // Preselection runs even when loading failed, and finds nothing in an empty
            // collection. Cards are matched by Number, so when several cards match, the last one
            // wins. Only SelectedSimCardData is assigned here; the card's IsSelected flag and
            // IsAnySelected keep their current values.
            var selectedSimCardData = parameters.Any() ? (parameters.GetValue(0) as SimCardData) : null;
            if (selectedSimCardData != null)
            {
                foreach (var simCardDataGroup in SimCardDataGroupCollection)
                {
                    foreach (var simCardData in simCardDataGroup.Where(simCardData =>
                        simCardData.Number.Equals(selectedSimCardData.Number)))
                    {
                        SelectedSimCardData = simCardData;
                    }
                }
            }

            await base.InitializeAsync(ct, parameters);
        }

        private async Task<ObservableCollection<SimCardDataGroup>> PrepareSimCardDataGroupCollectionAsync(SimCardData[] simCardDataArray, CancellationToken ct)
        {
            // Returning null rather than an empty collection tells InitializeAsync to keep its
            // current collection.
            if (simCardDataArray == null || simCardDataArray.Length == 0)
                return null;

            var observableObjects = await _observableObjectProvider.GetObservableObjectsCachedAsync(ct);

            if (observableObjects == null || observableObjects.Length == 0)
                return null;

            var result = new ObservableCollection<SimCardDataGroup>();

            foreach (var simCardData in simCardDataArray)
            {
                if (simCardData == null)
                    continue;

                ExtendedObject associatedExtendedObject = null;
                // Every device of every object is checked. A card's Number is converted with
                // ToApiPhoneNumber before it is compared with the device's phone for the current
                // user. If several devices match, the last one decides both the group and
                // IsNotHiddenPhoneNumber.
                foreach (var observableObject in observableObjects)
                {
                    foreach (var device in observableObject.Devices)
                    {
                        var devicePhoneNumber = device?.GetDevicePhone(_currentUser.UserId);
                        var simCardNumber = simCardData.Number?.ToApiPhoneNumber();
                        if (devicePhoneNumber != null && devicePhoneNumber.Equals(simCardNumber))
                        {
                            associatedExtendedObject = observableObject;
                            simCardData.IsNotHiddenPhoneNumber = device.CheckIsNotHiddenPhoneNumber();
                        }
                    }
                }

                // Cards that no device uses are left out of the list entirely.
                if (associatedExtendedObject == null)
                    continue;

                // Groups are keyed by the observable object's Id, so cards used by devices of the
                // same object share one group.
                var existingGroup = result.FirstOrDefault(group => group.ExtendedObject.Id.Equals(associatedExtendedObject.Id));

                if (existingGroup == null)
                {
                    var newGroup = new SimCardDataGroup { ExtendedObject = associatedExtendedObject };

                    simCardData.ExtendedObject = associatedExtendedObject;
                    // Subscribing lets a tick on the card itself reach
                    // SimCardDataOnPropertyChanged, which keeps the single-selection rule.
                    simCardData.PropertyChanged += SimCardDataOnPropertyChanged;

                    newGroup.Add(simCardData);
                    result.Add(newGroup);
                }
                else
                {
                    // A card counts as a duplicate only if Number, Code, FinishDate and Tariff all
                    // match one already in the group; duplicates are skipped and are not
                    // subscribed.
                    var contains = existingGroup.FirstOrDefault(d => d.Number.Equals(simCardData.Number) && d.Code.Equals(simCardData.Code) && d.FinishDate == simCardData.FinishDate && d.Tariff.Equals(simCardData.Tariff));
                    if (contains == null)
                    {
                        simCardData.ExtendedObject = associatedExtendedObject;
                        simCardData.PropertyChanged += SimCardDataOnPropertyChanged;
                        existingGroup.Add(simCardData);
                    }
                }
            }
            return result;
        }

        private void SimCardDataOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_blockSimCardDataOnPropertyChanged)
                return;

            // Only changes to IsSelected matter; changes to any other property are ignored.
            if (!e.PropertyName.Equals(nameof(SimCardData.IsSelected)))
                return;

            var simCardData = sender as SimCardData;
            if (simCardData == null)
                return;

            // For example, card A is selected and the user ticks B: the handler clears A and B,
            // sets B again while the flag is on, and IsAnySelected becomes true. Unticking the
            // selected card also ends here and sets it back to true, so the selection cannot be
            // emptied this way.
            UpdateSelection(simCardData);
            UpdateIsSelected();

            SelectedSimCardData = simCardData;
        }
        #endregion

        #region -- Public properties --

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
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

        public SimCardData SelectedSimCardData
        {
            get => _selectedSimCardData;
            set
            {
                _selectedSimCardData = value;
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
        #endregion

        #region -- AsyncCommand SelectionChangedCommand --

        public AsyncCommand<SimCardData> SelectionChangedCommand { get; set; }

        bool CanSelectionChanged(SimCardData simCardData)
        {
            return true;
        }

        Task SelectionChangedAsync(SimCardData selectedSimCardData, CancellationToken ct)
        {
            // A null parameter is ignored. With the flag set, this path does not pass through
            // SimCardDataOnPropertyChanged.
            if (selectedSimCardData == null)
                return Task.CompletedTask;

            UpdateSelection(selectedSimCardData);
            UpdateIsSelected();

            return Task.CompletedTask;
        }

        private void UpdateSelection(SimCardData selectedSimCardData)
        {
            _blockSimCardDataOnPropertyChanged = true;

            foreach (var simCardDataGroup in SimCardDataGroupCollection)
            {
                foreach (var simCardData in simCardDataGroup)
                {
                    simCardData.IsSelected = false;
                }
            }

            // Set after the clearing loop, so the chosen card ends selected even though the loop
            // cleared it too.
            selectedSimCardData.IsSelected = true;

            _blockSimCardDataOnPropertyChanged = false;
        }

        private void UpdateIsSelected()
        {
            // Recomputed by scanning every card instead of trusting the last write, so it reflects
            // the cards' real IsSelected values.
            IsAnySelected = SimCardDataGroupCollection
                .Any(simCardDataGroup => simCardDataGroup
                    .Any(simCardData => simCardData.IsSelected));

            // CanOk reads IsAnySelected, so this must run after the assignment above for the Ok
            // button to update.
            OkCommand.ChangeCanExecute();
        }
        #endregion

        #region -- AsyncCommand OkCommand --

        public AsyncCommand OkCommand { get; set; }

        bool CanOk()
        {
            return IsAnySelected;
        }

        async Task OkAsync(CancellationToken ct)
        {
            await DoAsyncResult(SelectedSimCardData);
        }
        #endregion

        #region -- AsyncCommand CancelCommand --

        public AsyncCommand CancelCommand { get; set; }

        bool CanCancel()
        {
            return true;
        }

        async Task CancelAsync(CancellationToken ct)
        {
            // A null result tells the caller that no card was chosen.
            await DoAsyncResult(null);
        }
        #endregion
    }
}
