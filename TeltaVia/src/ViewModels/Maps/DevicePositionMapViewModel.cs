using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Map = Xamarin.Forms.GoogleMaps.Map;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Models.Device;
using TeltaVia.Models.Geo;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Geo;
using TeltaVia.Services.Image;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Maps
{
    /// <summary>
    /// Shows the device's last position as a pin with an accuracy circle and address. It can also
    /// show the user's own location, toggled by the map's my-location button.
    /// </summary>
    public class DevicePositionMapViewModel : BasePageViewModel
    {
        #region services

        private readonly ICachingGeoProvider _geoProvider;
        private readonly IToastPresenter _toastPresenter;
        private readonly IImageResourceProvider _imageResourceProvider;

        #endregion

        #region props

        private bool _isLoading;
        private bool _isEmptyDevicePosition;

        private const double DefaultGetLocationTimeout = 20;
        private const string LocationPinImage = "location_pin";
        private const string NullPositionAddress = "null address";
        private readonly Point _locationPinAnchor = new Point(0.5, 0.768786);

        #endregion

        #region page lifecycle

        public DevicePositionMapViewModel(
            ICachingGeoProvider geoProvider,
            IToastPresenter toastPresenter,
            IImageResourceProvider imageResourceProvider
        )
        {
            _geoProvider = geoProvider;
            _toastPresenter = toastPresenter;
            _imageResourceProvider = imageResourceProvider;

            // Set to true so that the first ResumeAsync loads the map.
            ShouldRefresh = true;

            RefreshCommand = new AsyncCommand(RefreshAsync, CanRefresh);
        }

        public override async Task ResumeAsync()
        {
            IsActive = true;
            if (ShouldRefresh)
            {
                // Cleared before awaiting, so a re-entrant resume does not start a second refresh;
                // RefreshAsync sets it back in its finally block.
                ShouldRefresh = false;
                await RefreshAsync(CancellationToken.None);
            }

            await base.ResumeAsync();
        }

        public override async Task PauseAsync()
        {
            IsActive = false;
            await base.PauseAsync();
        }

        /// <summary>
        /// async void because it is an event handler; exceptions thrown after the delay are not
        /// observed by any caller.
        /// </summary>
        public override async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            base.OnConnectivityChanged(sender, e);

            // https://stackoverflow.com/questions/36798964/connectivity-changed-fired-but-return-result-not-sure-on-ios
            await Task.Delay(2000);

            // Refreshes only while the page is visible (IsActive); a paused page keeps
            // ShouldRefresh and refreshes on its next resume.
            if (HasInternetConnection && IsActive)
            {
                ShouldRefresh = true;
                await ResumeAsync();
            }
        }

        #endregion

        #region view-handled lifecycle props

        public bool ShouldRefresh { get; set; }

        public bool IsActive { get; set; }

        #endregion

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsEmptyDevicePosition
        {
            get { return _isEmptyDevicePosition; }
            set
            {
                _isEmptyDevicePosition = value;
                OnPropertyChanged(nameof(IsEmptyDevicePosition));
            }
        }

        #region commands

        public AsyncCommand RefreshCommand { get; set; }

        private bool CanRefresh()
        {
            return !IsLoading;
        }

        private bool IsGeolocationAvailable { get; set; }
        private bool CheckPermissions { get; set; }

        private async Task RefreshAsync(CancellationToken ct)
        {
            #region check location permissions

            try
            {
                var currentPermissions = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                IsGeolocationAvailable = currentPermissions == PermissionStatus.Granted;

                // The permission prompt is shown at most once per view model: CheckPermissions is
                // set only after a request, and later refreshes only read the status.
                if (!CheckPermissions)
                {
                    // check only
                    if (!IsGeolocationAvailable)
                    {
                        await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                        // once for session
                        currentPermissions = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                        IsGeolocationAvailable = currentPermissions == PermissionStatus.Granted;
                        CheckPermissions = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
            }

            #endregion

            try
            {
                IsLoading = true;

                // GetDevicePosition returns null instead of throwing on failure, so the map is
                // still created or updated with the default camera.
                DevicePosition = await GetDevicePosition(ct);
                IsEmptyDevicePosition = _geoProvider.IsEmptyPosition(DevicePosition);
                // The map is built once on the first successful refresh; after that, only its
                // camera and pins change.
                if (Map != null)
                {
                    UpdateMap();
                }
                else
                {
                    CreateMap();
                }

                // The location button needs a Map instance, and it is only configured when there
                // is a device position.
                if (!IsEmptyDevicePosition)
                {
                    DoMapLocationButton();
                }
            }
            catch (NoInternetConnectionException)
            {
                // do nothing
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                IsLoading = false;
                // Re-armed after every refresh, successful or not, so the next resume or
                // connectivity change refreshes again.
                ShouldRefresh = true;
            }
        }

        #endregion

        #region geo

        private DevicePosition DevicePositionSource { get; set; }

        private Position? DevicePosition { get; set; }

        private Position? CurrentPosition { get; set; }

        private async Task<Position?> GetDevicePosition(CancellationToken ct)
        {
            try
            {
                // The raw DevicePosition is kept because UpdateMapPins reads its Precision for the
                // circle.
                DevicePositionSource = await _geoProvider.GetCurrentDevicePosition(ct);
                return _geoProvider.GetPosition(DevicePositionSource);
            }
            catch (NoInternetConnectionException)
            {
                // do nothing
                return null;
            }
            catch (Exception ex)
            {
                _log.Error("Координаты устройства недоступны.\n" + ex.Message);
                _toastPresenter.ShowToast("Координаты устройства недоступны.\n" + ex.Message);
                return null;
            }
        }

        private async Task<Position?> GetCurrentPosition()
        {
            try
            {
                #region xamarin.android. GPS

                var location = await GetCurrentGeoPosition();
                if (location != null)
                    return new Position(location.Latitude, location.Longitude);
                return null;

                #endregion
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при определении местоположения.\n" + ex.Message);
                _toastPresenter.ShowToast("Ошибка при определении местоположения.\n" + ex.Message);
                return null;
            }
        }

        private async Task<Location> GetCurrentGeoPosition()
        {
            Location location = null;

            try
            {
                // Geolocation is not called without a granted permission; the result is null
                // instead.
                if (!IsGeolocationAvailable)
                {
                    return null;
                }

                // A cached fix is preferred. A fresh high-accuracy fix is requested only when none
                // exists, and it waits up to DefaultGetLocationTimeout (20 s).
                location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                    return location;

                location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High,
                                                              TimeSpan.FromSeconds(DefaultGetLocationTimeout)));
            }
            catch (Exception)
            {
            }

            if (location == null)
            {
                return null;
            }

            return location;
        }

        #endregion

        #region map

        public Grid MapContainer { get; set; }

        public Map Map { get; set; }

        /// <summary>
        /// async void; exceptions are caught inside. MapContainer must be set by the view before
        /// the first refresh, or Children.Add throws and a toast is shown.
        /// </summary>
        private async void CreateMap()
        {
            if (Map != null)
                return;

            try
            {
                // The initial camera uses the default view when the device position is empty, and
                // is otherwise centred on the device.
                var update = _geoProvider.IsEmptyPosition(DevicePosition) ? _geoProvider.GetDefaultCameraUpdate() : _geoProvider.GetCameraUpdate(DevicePosition);
                Map = new Map
                {
                    InitialCameraUpdate = update
                };
                MapContainer.Children.Add(Map);
                MapContainer.ForceLayout();
                await UpdateMapPins();
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
            }
        }

        private async void UpdateMap()
        {
            try
            {
                // Camera choice: default if there is no device position; device only if there is
                // no user position; otherwise a view fitting both.
                var update = _geoProvider.IsEmptyPosition(DevicePosition) ? _geoProvider.GetDefaultCameraUpdate() : _geoProvider.IsEmptyPosition(CurrentPosition) ? _geoProvider.GetCameraUpdate(DevicePosition) : _geoProvider.GetCameraUpdate(DevicePosition, CurrentPosition);
                await Map.AnimateCamera(update);
                await UpdateMapPins();
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
            }
        }

        private async Task UpdateMapPins()
        {
            if (Map == null)
                return;

            // Pins are rebuilt from scratch on every update, so a position that was removed (for
            // example, the user location toggled off) disappears.
            Map.Pins.Clear();
            if (!_geoProvider.IsEmptyPosition(DevicePosition))
            {
                var pin = await GetDevicePin(DevicePosition);
                Map.Pins.Add(pin);

                // The circle is drawn only for a positive precision. A zero precision leaves any
                // earlier circle in place, since circles are cleared only in DrawPrecisionCircle.
                if (DevicePositionSource != null && DevicePositionSource.Precision > 0)
                {
                    // HACK: delay to draw a position PIN on map first and after draw a circle
                    await Task.Delay(50);
                    DrawPrecisionCircle(DevicePositionSource.Precision);
                }
            }

            if (!_geoProvider.IsEmptyPosition(CurrentPosition))
            {
                var pin = await GetLocationPin(CurrentPosition);
                Map.Pins.Add(pin);
            }
        }

        private void DrawPrecisionCircle(double precision)
        {
            if (_geoProvider.IsEmptyPosition(DevicePosition))
            {
                return;
            }

            var circle = new Circle
            {
                Center = DevicePosition.GetValueOrDefault(),
                Radius = Distance.FromMeters(GetRealPrecisionInMeters(precision)), //метров
                StrokeColor = Color.FromRgba(30, 144, 255, 128),
                StrokeWidth = 1f,
                FillColor = Color.FromRgba(30, 144, 255, 64)
            };
            // Clearing first keeps exactly one accuracy circle on the map.
            Map.Circles.Clear();
            Map.Circles.Add(circle);
        }

        // get real distance from precision
        private double GetRealPrecisionInMeters(double precision)
        {
            // For this provider the precision value is divided by 10 to get metres, for example
            // 250 becomes a 25 m radius. Other providers' values are used as metres unchanged.
            if (App.IsProviderMagicSystems)
            {
                const double precisionCalibration = 10;
                return precision / precisionCalibration;
            }

            return precision;
        }

        // get device position Pin on map
        private async Task<Pin> GetDevicePin(Position? position)
        {
            if (position == null)
                return null;

            string label;
            try
            {
                // If the address lookup fails, a toast is shown and the pin is still added with
                // the NullPositionAddress label.
                label = await _geoProvider.GetPositionAddressCached(position.Value.Latitude, position.Value.Longitude, true);
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
                label = null;
            }

            // The anchor point below aligns this custom icon's tip with the position; it only
            // applies to this image.
            var positionImage = BitmapDescriptorFactory.FromStream(_imageResourceProvider.GetStreamFromResourceImage(LocationPinImage), null);

            var pin = new Pin
            {
                Type = PinType.Place,
                Label = label ?? NullPositionAddress,
                Position = position.Value,
                Icon = positionImage,
                Anchor = _locationPinAnchor
            };
            return pin;
        }

        /// <summary>
        /// Маркер местоположения пользователя клиента
        /// </summary>
        /// <returns>Новый маркер местоположения</returns>
        private async Task<Pin> GetLocationPin(Position? position)
        {
            if (position == null)
                return null;

            string label;
            try
            {
                label = await _geoProvider.GetPositionAddressCached(position.Value.Latitude, position.Value.Longitude, true);
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
                label = null;
            }

            var pin = new Pin
            {
                Type = PinType.Place,
                Label = label ?? NullPositionAddress,
                Position = position.Value,
            };
            return pin;
        }

        private void DoMapLocationButton()
        {
            if (IsGeolocationAvailable)
            {
                Map.MyLocationEnabled = true;
                Map.UiSettings.MyLocationButtonEnabled = true;
                Map.MyLocationButtonClicked -= MapOnMyLocationButtonClicked;
                Map.MyLocationButtonClicked += MapOnMyLocationButtonClicked;
            }
            else
            {
                Map.MyLocationEnabled = false;
                Map.UiSettings.MyLocationButtonEnabled = false;
            }
        }

        private bool MyLocationToggleFlag { get; set; }
        private async void MapOnMyLocationButtonClicked(
            object sender,
            MyLocationButtonClickedEventArgs eventArgs
        )
        {
            // Each click alternates between showing and hiding the user's position. Setting
            // Handled before the first await stops the map's default my-location behaviour.
            eventArgs.Handled = true;
            MyLocationToggleFlag = !MyLocationToggleFlag;
            // A failed or denied lookup gives null, so the toggle is on but no user pin is drawn.
            CurrentPosition = MyLocationToggleFlag ? await GetCurrentPosition() : null;
            UpdateMap();
        }

        #endregion
    }
}
