/*
 * Loads the current user's SIM card services from the provider into a bindable collection and
 * opens a page picked by each tapped service's type code, passing the service as that page's only
 * parameter. InitializeAsync and RefreshCommand share RefreshAsync, which sets
 * IsRefreshViewLoading while a load runs; CanRefresh reads that flag. HasAvailableServices follows
 * whether the last successful load returned any services. A failed load leaves both the collection
 * and that flag unchanged and shows the error as a toast.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.SimCard;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Logging;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.SimCard;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Essentials;

namespace TeltaVia.ViewModels.SimCard
{
    /// <summary>
    /// Lists the SIM card services for the current user and opens the page that fits each service
    /// type.
    /// </summary>
    public class SimCardServicesPageViewModel : BasePageViewModel
    {
        public const string OsagoServiceCode = "osago";
        public const string ProlongationServiceCode = "prolongation";
        public const string RoamingServiceCode = "roaming";
        public const string FreezeServiceCode = "freeze";

        private readonly ISimCardProvider _simCardProvider;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IToastPresenter _toastPresenter;

        public SimCardServicesPageViewModel(ISimCardProvider simCardProvider, IViewModelPresenter viewModelPresenter, IToastPresenter toastPresenter)
        {
            _simCardProvider = simCardProvider;
            _viewModelPresenter = viewModelPresenter;
            _toastPresenter = toastPresenter;

            GoToSimCardServiceCommand = new AsyncCommand<SimCardService>(GoToSimCardServiceAsync);

            // CanRefresh returns false while IsRefreshViewLoading is true, so the command reports
            // that it cannot run during a load.
            RefreshCommand = new AsyncCommand(RefreshAsync, CanRefresh);
        }

        public override Task InitializeAsync(CancellationToken ct)
        {
            // Starts as true so the empty-state view does not flash before the first load
            // finishes.
            HasAvailableServices = true;
            // The refresh task is returned, so a caller that awaits initialization also waits for
            // the first load.
            return RefreshAsync(ct);
        }

        private ObservableCollection<SimCardService> _simCardServices;
        public ObservableCollection<SimCardService> SimCardServices
        {
            get => _simCardServices;
            set
            {
                _simCardServices = value;
                OnPropertyChanged();
            }
        }

        private bool _hasAvailableServices;
        public bool HasAvailableServices
        {
            get => _hasAvailableServices;
            set
            {
                _hasAvailableServices = value;
                OnPropertyChanged();
            }
        }

        #region -- AsyncCommand GoToSimCardServiceCommand --

        public AsyncCommand<SimCardService> GoToSimCardServiceCommand { get; set; }

        private async Task GoToSimCardServiceAsync(SimCardService simCardService, CancellationToken ct)
        {
            HapticFeedback.Perform(HapticFeedbackType.LongPress);

            // Services with no type are ignored after the haptic tap.
            if (simCardService?.ServiceType == null ||
                string.IsNullOrWhiteSpace(simCardService.ServiceType))
                return;

            // Type codes are compared exactly, with case; osago and prolongation have their own
            // pages, and any other type, roaming and freeze included, opens the orders page.
            if (simCardService.ServiceType.Equals(OsagoServiceCode))
                await _viewModelPresenter.OpenViewModelAsync(typeof(OsagoPageViewModel), ct, new object[] { simCardService });
            else if (simCardService.ServiceType.Equals(ProlongationServiceCode))
                await _viewModelPresenter.OpenViewModelAsync(typeof(ProlongationPageViewModel), ct, new object[] { simCardService });
            else
                await _viewModelPresenter.OpenViewModelAsync(typeof(SimCardOrdersPageViewModel), ct, new object[] { simCardService });
        }

        #endregion

        #region -- AsyncCommand RefreshCommand --

        private bool _isRefreshViewLoading;
        public bool IsRefreshViewLoading
        {
            get => _isRefreshViewLoading;
            set
            {
                _isRefreshViewLoading = value;
                OnPropertyChanged();
            }
        }

        public AsyncCommand RefreshCommand { get; set; }

        private bool CanRefresh()
        {
            return !IsRefreshViewLoading;
        }

        private async Task RefreshAsync(CancellationToken ct)
        {
            try
            {
                // The flag is set inside the try block, so the finally block resets it even when
                // the provider throws.
                IsRefreshViewLoading = true;
                var simCardServicesArray = await _simCardProvider.GetCurrentUserSimCardServicesAsync(ct);
                // A null array from the provider makes the ObservableCollection constructor throw
                // ArgumentNullException, which the catch below turns into a toast.
                SimCardServices = new ObservableCollection<SimCardService>(simCardServicesArray);
                // For example, an empty array gives an empty collection and sets this to false,
                // replacing the true set by InitializeAsync.
                HasAvailableServices = SimCardServices.Any();
            }
            catch (Exception e)
            {
                // Every exception, cancellation of ct included, is logged and shown as a toast
                // instead of being rethrown, so InitializeAsync and the refresh command still
                // complete normally.
                _log.Error(this, e);
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsRefreshViewLoading = false;
            }
        }
        #endregion
    }
}
