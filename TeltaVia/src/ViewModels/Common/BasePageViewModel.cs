using System.Threading.Tasks;
using Autofac;
using TeltaVia.Helpers;
using TeltaVia.Services.Bluetooth;
using TeltaVia.Services.Logging;
using Xamarin.Essentials;

namespace TeltaVia.ViewModels.Common
{
    /// <summary>
    /// Base for pages: keeps HasBleConnection, HasInternetConnection and Subtitle up to date from
    /// network and Bluetooth events.
    /// </summary>
    public class BasePageViewModel : BaseViewModel, IBasePageViewModel, IViewModelInitializable
    {
        private readonly IStarlineBleProvider _starlineBleProvider;
        
        public BasePageViewModel()
        {
            // Resolved from the global container rather than injected, so derived classes do not
            // have to pass it in their constructors.
            _starlineBleProvider = IoC.Container.Resolve<IStarlineBleProvider>();
            SubscribeToConnectivityEvents();
        }

        /// <summary>
        /// Subscribes to the network and Bluetooth events and refreshes the state at once. The
        /// events are static or long-lived and keep a reference to the page, so PauseAsync
        /// unsubscribes and ResumeAsync subscribes again.
        /// </summary>
        private void SubscribeToConnectivityEvents()
        {
            // Removing the handler before adding it keeps this instance from subscribing twice.
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            _starlineBleProvider.BluetoothStateChanged -= StarlineBleProviderOnBluetoothStateChanged;
            _starlineBleProvider.BluetoothStateChanged += StarlineBleProviderOnBluetoothStateChanged;
            _starlineBleProvider.OnDeviceConnectedStateChanged -= StarlineBleProviderOnOnDeviceConnectedStateChanged;
            _starlineBleProvider.OnDeviceConnectedStateChanged += StarlineBleProviderOnOnDeviceConnectedStateChanged;
            
            // Runs here so the state is correct before any event has been raised.
            DoConnectivityData();
        }

        public virtual void StarlineBleProviderOnBluetoothStateChanged(object sender, bool e)
        {
            DoConnectivityData();
        }

        public virtual void StarlineBleProviderOnOnDeviceConnectedStateChanged(object sender, bool e)
        {
            DoConnectivityData();
        }
        
        public virtual void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            DoConnectivityData();
        }

        public virtual Task PauseAsync()
        {
            _log.Debug(this);
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            _starlineBleProvider.BluetoothStateChanged -= StarlineBleProviderOnBluetoothStateChanged;
            _starlineBleProvider.OnDeviceConnectedStateChanged -= StarlineBleProviderOnOnDeviceConnectedStateChanged;
            return Task.FromResult(true);
        }
        public virtual Task ResumeAsync()
        {
            _log.Debug(this);
            SubscribeToConnectivityEvents();
            return Task.FromResult(true);
        }

        protected void DoConnectivityData()
        {
            HasBleConnection = _starlineBleProvider.IsReady;
            HasInternetConnection = ConnectivityHelper.HasInternetConnection();
            Subtitle = GetConnectivityDescription();
        }

        
        private string _title;
        private string _internalTitle;
        private string _subtitle;
        private bool _hasInternetConnection;
        private bool _hasBleConnection;
        
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        public string InternalTitle
        {
            get => _internalTitle;
            set
            {
                _internalTitle = value;
                OnPropertyChanged(nameof(InternalTitle));
            }
        }
        public string Subtitle
        {
            get => _subtitle;
            set
            {
                _subtitle = value;
                OnPropertyChanged(nameof(Subtitle));
            }
        }
        public bool HasInternetConnection
        {
            get => _hasInternetConnection;
            set
            {
                _hasInternetConnection = value;
                OnPropertyChanged(nameof(HasInternetConnection));
            }
        }
        public bool HasBleConnection
        {
            get => _hasBleConnection;
            set
            {
                _hasBleConnection = value;
                OnPropertyChanged(nameof(HasBleConnection));
            }
        }

        /// <summary>
        /// Text for each state: no BLE and no network gives "Нет сети"; no BLE with network gives
        /// null (no subtitle); BLE with network gives "BLE"; BLE without network gives "Нет сети,
        /// BLE". When IsProviderMagicSystems is set, ", только SMS" is added after "Нет сети".
        /// </summary>
        private string GetConnectivityDescription()
        {
            if (!HasBleConnection)
            {
                if (!ConnectivityHelper.HasInternetConnection())
                {
                    return "Нет сети" + (App.IsProviderMagicSystems  ? ", только SMS" : "");
                }
                return null;
            }

            if (ConnectivityHelper.HasInternetConnection())
            {
                return "BLE";
            }
            return "Нет сети" + (App.IsProviderMagicSystems ? ", только SMS" : "") + ", BLE";
        }
    }
}
