/*
 * Keeps a home page's subtitle and connection flags in step with internet and BLE state, and opens
 * the five section view models at start. The constructor subscribes to the platform connectivity
 * event and to the BLE provider's Bluetooth-state and device-connected events. Each handler calls
 * DoConnectivityData, which refreshes both flags and then rebuilds Subtitle from them. Start opens
 * the sections concurrently, reports a failure as a toast and then takes an initial connectivity
 * reading. The finalizer removes the same three subscriptions.
 */
using System;
using System.Threading;
using Xamarin.Essentials;
using System.Threading.Tasks;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using TeltaVia.ViewModels.State;
using TeltaVia.Extensions;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.Events;
using TeltaVia.ViewModels.Maps;
using TeltaVia.Services.Bluetooth;
using TeltaVia.Helpers;

namespace TeltaVia.ViewModels
{
    public class HomePageViewModel : BaseViewModel
    {
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IToastPresenter _toastPresenter;
        private readonly IStarlineBleProvider _starlineBleProvider;
        private string _title;
        private string _subtitle;
        private bool _hasInternetConnection;
        private bool _hasBleConnection;

        public HomePageViewModel(IViewModelPresenter viewModelPresenter,
            IToastPresenter toastPresenter,
            IStarlineBleProvider starlineBleProvider)
        {
            _viewModelPresenter = viewModelPresenter;
            _toastPresenter = toastPresenter;
            _starlineBleProvider = starlineBleProvider;

            Connectivity.ConnectivityChanged += OnConnectivityChanged;

            _starlineBleProvider.BluetoothStateChanged += StarlineBleProviderOnBluetoothStateChanged;
            _starlineBleProvider.OnDeviceConnectedStateChanged += StarlineBleProviderOnOnDeviceConnectedStateChanged;
        }

        public virtual void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e) => DoConnectivityData();

        private void StarlineBleProviderOnBluetoothStateChanged(object sender, bool e) => DoConnectivityData();

        private void StarlineBleProviderOnOnDeviceConnectedStateChanged(object sender, bool e) => DoConnectivityData();

        protected void DoConnectivityData()
        {
            // HasBleConnection must be set before Subtitle, since GetConnectivityDescription reads
            // that property to choose its text.
            HasBleConnection = _starlineBleProvider.IsReady;
            HasInternetConnection = ConnectivityHelper.HasInternetConnection();
            Subtitle = GetConnectivityDescription();
        }

        ~HomePageViewModel()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            _starlineBleProvider.BluetoothStateChanged -= StarlineBleProviderOnBluetoothStateChanged;
            _starlineBleProvider.OnDeviceConnectedStateChanged -= StarlineBleProviderOnOnDeviceConnectedStateChanged;
        }

        public async Task Start(CancellationToken ct)
        {
            try
            {
                // The five pages open concurrently; if any fails, the await throws the first of
                // their exceptions and the remaining lines of Start still run.
                await Task.WhenAll(
                    _viewModelPresenter.OpenViewModelAsync<StatePageViewModel>(ct),
                    _viewModelPresenter.OpenViewModelAsync<MainMenuViewModel>(ct),
                    _viewModelPresenter.OpenViewModelAsync<EventsPageViewModel>(ct),
                    _viewModelPresenter.OpenViewModelAsync<ControlPageViewModel>(ct),
                    _viewModelPresenter.OpenViewModelAsync<MapPageViewModel>(ct)
                );
            }
            catch (Exception ex)
            {
                // Only the message is shown; the failure does not stop the connectivity reading
                // below.
                _toastPresenter.ShowToast(ex.Message);
            }
            // Called after the catch so the subtitle and flags are filled even when opening a
            // section failed.
            DoConnectivityData();
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged();
            }
        }

        public string Subtitle
        {
            get { return _subtitle; }
            set
            {
                _subtitle = value;
                OnPropertyChanged();
            }
        }

        public bool HasInternetConnection
        {
            get { return _hasInternetConnection; }
            set
            {
                _hasInternetConnection = value;
                OnPropertyChanged();
            }
        }

        public bool HasBleConnection
        {
            get { return _hasBleConnection; }
            set
            {
                _hasBleConnection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Maps the two states to subtitle text: no BLE with internet gives null, no BLE without
        /// internet gives the no-network text, BLE with internet gives "BLE", and BLE without
        /// internet gives the no-network text followed by ", BLE". The internet state is queried
        /// again here rather than read from HasInternetConnection.
        /// </summary>
        private string GetConnectivityDescription()
        {
            if (!HasBleConnection)
            {
                // The SMS note is added only when App.IsProviderMagicSystems is true.
                var text = "Нет сети" + (App.IsProviderMagicSystems ? ", только SMS" : "");
                // With internet but no BLE the subtitle is cleared by returning null.
                return ConnectivityHelper.HasInternetConnection() ? null : text;
            }
            if (ConnectivityHelper.HasInternetConnection())
            {
                return "BLE";
            }
            else 
            {
                return "Нет сети" + (App.IsProviderMagicSystems ? ", только SMS" : "") + ", BLE";
            }
        }
    }
}
