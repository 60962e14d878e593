/*
 * Keeps the selected device and the object that owns it, writing the string fields through
 * PreferencesHelper and holding the model objects in memory. SynchronizeActiveDeviceAsync loads
 * the object list from the network or the cache, depending on the sync type and connectivity, and
 * falls back to the cache when loading fails. It then selects the object containing the requested
 * or stored device id, or else the first object that has devices, and writes the cache as the sync
 * type requires. InitializeActiveDevice fills every field, works out the next device for
 * SwitchToNextDevice and sets the App provider flags. It writes DeviceId last, and that setter
 * broadcasts a DeviceSelectedMessage and refreshes the widget.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Helpers;
using TeltaVia.Messages;
using TeltaVia.Models.Device;
using TeltaVia.Services.Events;
using TeltaVia.Services.Geo;
using TeltaVia.Services.Logging;
using TeltaVia.Services.User;
using TeltaVia.Services.Widget;

namespace TeltaVia.Services.Device
{
    public class ActiveDevice : IActiveDevice
    {
        private readonly ILog _logging;
        private readonly ICurrentUser _currentUser;
        private readonly IObservableObjectProvider _observableObjectProvider;
        private readonly IApplicationWidgetService _applicationWidgetService;
        /// <summary>
        /// Provider names that IsProvider matches against Device.Provider, ignoring case.
        /// </summary>
        const string Pandora = "pandora";
        const string MagicSystems = "magicsystems";
        const string Starline = "starline";
        const string Autofon = "autofon";

        public ActiveDevice(ILog logging, ICurrentUser currentUser,
            IObservableObjectProvider observableObjectProvider,
            IApplicationWidgetService applicationWidgetService)
        {
            _logging = logging;
            _currentUser = currentUser;
            _observableObjectProvider = observableObjectProvider;
            _applicationWidgetService = applicationWidgetService;
        }

        /// <summary>
        /// Held only in memory, unlike the string properties below, which go through
        /// PreferencesHelper.
        /// </summary>
        public ExtendedObject ActiveObject { get; set; }
        public ExtendedDevice Device { get; set; }

        public string DeviceId
        {
            get => PreferencesHelper.GetProperty<string>(this);
            // Every write, null included, is stored, announced to MessagingCenter subscribers and
            // pushed to the widget. The other properties only store their value.
            set
            {
                PreferencesHelper.SetProperty(this, value);
                MessagingCenter.Send<IActiveDevice, DeviceSelectedMessage>(this, nameof(DeviceSelectedMessage),
                    new DeviceSelectedMessage { DeviceId = value });
                _applicationWidgetService.UpdateWidget();
            }
        }

        public string DeviceName
        {
            get => PreferencesHelper.GetProperty<string>(this);
            set => PreferencesHelper.SetProperty(this, value);
        }

        public string ObjectId
        {
            get => PreferencesHelper.GetProperty<string>(this);
            set => PreferencesHelper.SetProperty(this, value);
        }

        public string ObjectName
        {
            get => PreferencesHelper.GetProperty<string>(this);
            set => PreferencesHelper.SetProperty(this, value);
        }

        public string PhoneNumber
        {
            get => PreferencesHelper.GetProperty<string>(this);
            set => PreferencesHelper.SetProperty(this, value);
        }

        public string Provider
        {
            get => PreferencesHelper.GetProperty<string>(this);
            set => PreferencesHelper.SetProperty(this, value);
        }

        public string ProviderAccountId
        {
            get => PreferencesHelper.GetProperty<string>(this);
            set => PreferencesHelper.SetProperty(this, value);
        }

        /// <summary>
        /// Set by InitializeNextDevice, and null when the active object has fewer than two devices
        /// or no active device.
        /// </summary>
        ExtendedDevice NextDevice { get; set; }

        public bool HasNextDevice => NextDevice != null;

        public async Task SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType syncType, CancellationToken ct,
            string targetDeviceId = null)
        {
            ExtendedObject[] extendedObjects;
            // When offline, the cache is checked first so that an empty cache fails at once with a
            // non-notified exception. With a cache present, the try block still runs, and a
            // failing network call falls back to the cache in the catch.
            if (!ConnectivityHelper.HasInternetConnection())
            {
                extendedObjects = _observableObjectProvider.GetObservableObjectsCached();
                if (extendedObjects == null || extendedObjects.Length == 0)
                {
                    throw new NoInternetConnectionException { IsNotificated = false };
                }
            }

            // needToSaveCache marks a PreferCache run that had to fetch from the network.
            // syncExceptionButCacheIsOk marks data that came from the cache after a failure, so it
            // is not written back.
            var needToSaveCache = false;
            var syncExceptionButCacheIsOk = false;

            try
            {
                if (syncType == ActiveDeviceSynchronizeType.Update
                    || syncType == ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData)
                {
                    extendedObjects = await _observableObjectProvider.GetObservableObjectsAsync(ct).ConfigureAwait(false);
                }
                else
                {
                    extendedObjects = _observableObjectProvider.GetObservableObjectsCached();
                    if (extendedObjects == null || extendedObjects.Length == 0)
                    {
                        extendedObjects = await _observableObjectProvider.GetObservableObjectsAsync(ct)
                            .ConfigureAwait(false);
                        needToSaveCache = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                extendedObjects = _observableObjectProvider.GetObservableObjectsCached();
                if (extendedObjects == null || extendedObjects.Length == 0)
                {
                    throw new System.InvalidOperationException(
                        $"Ошибка при синхронизации списка объектов и устройств учетной записи", ex);
                }

                syncExceptionButCacheIsOk = true;
            }

            if (syncType == ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData)
            {
                ClearAllActiveDeviceDependentData();
            }

            // A load that returns no objects without throwing leaves no device selected.
            if (extendedObjects == null || extendedObjects.Length == 0)
            {
                ClearAllActiveDeviceDependentData();
                return;
            }

            // Only objects with at least one device can become active.
            var filteredObjects = extendedObjects.Where(o => o.Devices.Length > 0).ToArray();
            if (filteredObjects.Length == 0)
            {
                ClearAllActiveDeviceDependentData();
                return;
            }

            // An explicit targetDeviceId takes precedence over the stored DeviceId.
            var activeDeviceId = targetDeviceId ?? DeviceId;
            // The null check makes a null id match nothing, so it falls through to the first
            // object below.
            var extendedObject =
                filteredObjects.FirstOrDefault(o => o.Devices.Any(d => d.Id.Equals(activeDeviceId) && activeDeviceId != null));
            // Unknown id, for example a device removed from the account: the data is cleared and
            // the first device of the first object is selected.
            if (extendedObject == null)
            {
                ClearAllActiveDeviceDependentData();
                extendedObject = filteredObjects.FirstOrDefault();
                InitializeActiveDevice(extendedObject);
            }
            else
            {
                InitializeActiveDevice(extendedObject, activeDeviceId);
            }

            // Update modes replace the cache with the fresh list unless it came from the cache.
            // PreferCache writes only when it had to fetch.
            switch (syncType)
            {
                case ActiveDeviceSynchronizeType.Update:
                    if (!syncExceptionButCacheIsOk)
                    {
                        _observableObjectProvider.InvalidateCache();
                        _observableObjectProvider.SetCache(extendedObjects);
                    }

                    break;
                case ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData:
                    if (!syncExceptionButCacheIsOk)
                    {
                        _observableObjectProvider.InvalidateCache();
                        _observableObjectProvider.SetCache(extendedObjects);
                    }

                    break;
                case ActiveDeviceSynchronizeType.PreferCache:
                    if (needToSaveCache)
                    {
                        _observableObjectProvider.SetCache(extendedObjects);
                    }

                    break;
            }
        }

        /// <summary>
        /// Does nothing without an active object or a next device. Otherwise it clears dependent
        /// data and re-selects within the same object.
        /// </summary>
        public void SwitchToNextDevice()
        {
            if (ActiveObject == null || NextDevice == null)
            {
                return;
            }

            ClearAllActiveDeviceDependentData();
            InitializeActiveDevice(ActiveObject, NextDevice.Id);
        }

        /// <summary>
        /// Wipes all Xamarin.Essentials Preferences and every Barrel entry, then records the time
        /// in the "g" short date and time format on the current user.
        /// </summary>
        void ClearAllActiveDeviceDependentData()
        {
            Preferences.Clear();
            MonkeyCache.FileStore.Barrel.Current.EmptyAll();
            _currentUser.ClearCacheDateTime = System.DateTime.Now.ToString("g");
        }

        void InitializeActiveDevice(ExtendedObject extendedObject, string deviceId = null)
        {
            // Logged before being thrown so the failure is recorded even if the caller swallows
            // it.
            if (extendedObject == null)
            {
                var ex = new System.InvalidOperationException($"Ошибка при инициализации активного устройства");
                _logging.Error(ex);
                throw ex;
            }

            ActiveObject = extendedObject;

            ObjectName = extendedObject.Name;
            ObjectId = extendedObject.Id;

            // Without an id, the object's first device is used. An id with no match leaves device
            // null, and the name and provider fields become null.
            var device = deviceId == null
                ? extendedObject.Devices?.FirstOrDefault()
                : extendedObject.Devices.FirstOrDefault(d => d.Id.Equals(deviceId));

            Device = device;

            DeviceName = device?.Name;
            Provider = device?.Provider;
            ProviderAccountId = device?.ProviderAccountId;

            // The phone number is stored only when it is not hidden, and is reset to null
            // otherwise.
            if (device.CheckIsNotHiddenPhoneNumber())
            {
                PhoneNumber = device.GetDevicePhone(_currentUser.UserId);
            }
            else
            {
                PhoneNumber = null;
            }

            InitializeNextDevice(extendedObject, device);

            // Runs after Device is assigned, because IsProvider reads Device.
            App.IsProviderMagicSystems = IsProvider(MagicSystems);
            App.IsProviderStarline = IsProvider(Starline);
            App.IsProviderPandora = IsProvider(Pandora);
            App.IsProviderAutofon = IsProvider(Autofon);

            // Written last so subscribers reacting to its message find the other fields already
            // stored.
            DeviceId = device?.Id;
        }

        /// <summary>
        /// Cycles through the object's devices with wrap-around. With 3 devices and the active one
        /// at index 2, (2 + 1) % 3 = 0 selects the first device.
        /// </summary>
        void InitializeNextDevice(ExtendedObject extendedObject, ExtendedDevice activeExtendedDevice)
        {
            if (extendedObject == null || activeExtendedDevice == null)
            {
                NextDevice = null;
                return;
            }

            var devicesLength = extendedObject.Devices.Length;
            if (devicesLength <= 1)
            {
                NextDevice = null;
                return;
            }

            // If the lookup yields -1 for an id not found, the result is index 0.
            var activeDeviceIndex = extendedObject.Devices.IndexOf(device => device.Id.Equals(activeExtendedDevice.Id));
            var nextDeviceIndex = (activeDeviceIndex + 1) % devicesLength;
            NextDevice = extendedObject.Devices[nextDeviceIndex];
        }

        /// <summary>
        /// Lower-cases both sides, so "StarLine" matches Starline. Returns false for a missing
        /// device or a blank provider.
        /// </summary>
        bool IsProvider(string providerName)
        {
            if (Device == null)
                return false;
            if (string.IsNullOrWhiteSpace(Device.Provider))
                return false;
            return string.Equals(Device.Provider.ToLower(), providerName.ToLower(),
                System.StringComparison.InvariantCulture);
        }
    }
}
