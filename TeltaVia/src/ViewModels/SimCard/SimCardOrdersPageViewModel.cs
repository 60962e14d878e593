/*
 * Shows a user's SIM card orders for the service passed in as the first navigation parameter,
 * labelling each order with the name of the object whose device holds that number. InitializeAsync
 * stores the service and loads the list. ResumeAsync reloads it on later returns to the page.
 * RefreshAsync fetches the orders and the cached objects, matches order numbers against each
 * device's phone for the current user, then publishes a new collection. Both commands are gated on
 * IsRefreshViewLoading, which RefreshAsync raises for the whole load and clears in its finally
 * block.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Extensions;
using TeltaVia.Extensions;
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
    /// <summary>
    /// Past orders for one service type, labelled with the name of the object whose device holds
    /// each order's number.
    /// </summary>
    public class SimCardOrdersPageViewModel : BasePageViewModel
    {
        private readonly ISimCardProvider _simCardProvider;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IObservableObjectProvider _observableObjectProvider;
        private readonly ICurrentUser _currentUser;
        private readonly IToastPresenter _toastPresenter;

        /// <summary>
        /// Stays false until the first ResumeAsync, which sets it; InitializeAsync never touches
        /// it.
        /// </summary>
        private bool _isInitialized;
        private SimCardService _currentSimCardService;
        private bool _isRefreshViewLoading;
        private ObservableCollection<SimCardOrder> _simCardOrders;

        public SimCardOrdersPageViewModel(
            ISimCardProvider simCardProvider,
            IViewModelPresenter viewModelPresenter,
            IObservableObjectProvider observableObjectProvider,
            ICurrentUser currentUser,
            IToastPresenter toastPresenter)
        {
            _simCardProvider = simCardProvider;
            _viewModelPresenter = viewModelPresenter;
            _observableObjectProvider = observableObjectProvider;
            _currentUser = currentUser;
            _toastPresenter = toastPresenter;

            // Both predicates read IsRefreshViewLoading, so refreshing and opening the new-order
            // page share one busy state.
            RefreshCommand = new AsyncCommand(RefreshAsync, CanRefresh);
            GoToNewOrderPageCommand = new AsyncCommand(GoToNewOrderPageAsync, CanGoToNewOrderPage);
        }

        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            // The first parameter is read with an as-cast, so a missing parameter or one of
            // another type both end up as null here.
            var simCardService = parameters.Any() ? parameters.GetValue(0) as SimCardService : null;
            if (simCardService == null)
            {
                // An early return skips both the load and base.InitializeAsync, and
                // CurrentSimCardService keeps its previous value.
                return;
            }

            // This must be set before RefreshAsync, which reads its ServiceType.
            CurrentSimCardService = simCardService;
            InternalTitle = CurrentSimCardService.Title;
            await RefreshAsync(ct);
            // Base initialization is awaited only after the first load finishes, successfully or
            // not, because RefreshAsync catches its own errors.
            await base.InitializeAsync(ct, parameters);
        }

        /// <summary>
        /// The first resume after initialization is skipped because InitializeAsync has already
        /// loaded. Later resumes reload, for example after returning from the new-order page.
        /// </summary>
        public override async Task ResumeAsync()
        {
            await base.ResumeAsync();
            if (!_isInitialized)
            {
                _isInitialized = true;
                return;
            }

            // Resume has no token of its own, so this reload cannot be cancelled.
            await RefreshAsync(CancellationToken.None);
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

        public bool IsRefreshViewLoading
        {
            get => _isRefreshViewLoading;
            set
            {
                _isRefreshViewLoading = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SimCardOrder> SimCardOrders
        {
            get => _simCardOrders;
            set
            {
                _simCardOrders = value;
                OnPropertyChanged();
            }
        }

        public AsyncCommand RefreshCommand { get; set; }

        private bool CanRefresh()
        {
            // Disabled while loading, so refreshes do not overlap. The new-order button uses the
            // same rule.
            return !IsRefreshViewLoading;
        }

        private async Task RefreshAsync(CancellationToken ct)
        {
            try
            {
                // Set before the first await so both commands report they cannot run for the whole
                // load. The finally block clears it even when a call throws.
                IsRefreshViewLoading = true;
                // Orders are fetched for the current service type only.
                var orders = await _simCardProvider.GetCurrentUserSimCardOrdersAsync(CurrentSimCardService.ServiceType, ct);
                // When this returns null, no labels are applied, but the fetched orders are still
                // shown.
                var extendedObjects = await _observableObjectProvider.GetObservableObjectsCachedAsync(ct);
                if (extendedObjects != null)
                {
                    foreach (var extendedObject in extendedObjects)
                    {
                        foreach (var device in extendedObject.Devices)
                        {
                            // The phone is looked up for the current user's id. A null device
                            // gives a null phone here instead of throwing.
                            var devicePhone = device?.GetDevicePhone(_currentUser.UserId);
                            // Every device is compared with every order. An order whose number matches
                            // no device keeps its ObjectName and hidden-number flag unchanged. When
                            // several devices match, the last one wins.
                            foreach (var order in orders)
                            {
                                // The order number is converted to the API format so it compares equal
                                // to the device phone.
                                if (order.Number.ToApiPhoneNumber().Equals(devicePhone))
                                {
                                    order.ObjectName = extendedObject.Name;
                                    // The flag comes from the same device whose phone matched, so
                                    // it stays paired with ObjectName.
                                    order.IsNotHiddenPhoneNumber = device.CheckIsNotHiddenPhoneNumber();
                                }
                            }
                        }
                    }
                }

                // The list is replaced as a whole rather than edited in place, so bindings get one
                // change notification. If anything above throws, this line is skipped and the
                // previous list stays visible.
                SimCardOrders = new ObservableCollection<SimCardOrder>(orders);
            }
            catch (Exception e)
            {
                // Errors are logged and their message is shown as a toast, then swallowed, so
                // callers of RefreshAsync always see it complete normally.
                _log.Error(this, e);
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsRefreshViewLoading = false;
            }
        }

        public AsyncCommand GoToNewOrderPageCommand { get; set; }

        private bool CanGoToNewOrderPage()
        {
            return !IsRefreshViewLoading;
        }

        private async Task GoToNewOrderPageAsync(CancellationToken ct)
        {
            // The current service is passed along as the new page's parameter. When the user comes
            // back, ResumeAsync reloads this list.
            await _viewModelPresenter.OpenViewModelAsync(typeof(SimCardNewOrderPageViewModel), ct, CurrentSimCardService);
        }
    }
}
