/*
 * Edits one geozone, or builds a new one when none is injected, and saves it through the caching
 * geo provider. The zone is a rectangle held as two corner coordinates, low corner then high
 * corner as GetDefaultBound builds them; ReplaceGeozone moves an existing rectangle to a new
 * centre. The same Geozone instance is handed to the setup page, which changes its SMS and active
 * flags in place, and is sent to the provider on save. Saving passes a message back through
 * ResultSource before closing, so the opener can show it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Autofac;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Models.Geo;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Geo;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Maps
{
    public class GeozonePageViewModel : BasePageViewModel, IResultPageViewModel<string>
    {
        private readonly ICachingGeoProvider _geoProvider;
        private readonly IToastPresenter _toastPresenter;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IActiveDevice _activeDevice;
        /// <summary>
        /// Null in create mode until ResumeAsync builds a zone; until then GeozoneName and Points
        /// return null.
        /// </summary>
        private Geozone _geozone;

        public GeozonePageViewModel(ICachingGeoProvider geoProvider,
            IToastPresenter toastPresenter,
            IActiveDevice activeDevice,
            IViewModelPresenter viewModelPresenter,
            Geozone geozone)
        {
            _geoProvider = geoProvider;
            _toastPresenter = toastPresenter;
            _activeDevice = activeDevice;
            _viewModelPresenter = viewModelPresenter;
            _geozone = geozone;

            SaveGeozoneCommand = new AsyncCommand(SaveGeozone, CanExecute);
            NavigateToCarCommand = new AsyncCommand(NavigateToCar, CanExecute);
            SetupGeozoneCommand = new AsyncCommand(NavigateToGeozoneSetup, CanExecute);
            ResultSource = new AsyncResultSource<string>();

            // The title is read only once here; in create mode _geozone is still null, so both the
            // name and the title are null at this point.
            InternalTitle = GeozoneName;
        }

        /// <summary>
        /// Save, navigate-to-car and setup all need a connection.
        /// </summary>
        private bool CanExecute()
   => HasInternetConnection;

        public override async void OnConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            base.OnConnectivityChanged(sender, e);
            // After a 1 s wait, the three commands re-read CanExecute against the new connectivity
            // state.
            await Task.Delay(1000);
            SaveGeozoneCommand.ChangeCanExecute();
            NavigateToCarCommand.ChangeCanExecute();
            SetupGeozoneCommand.ChangeCanExecute();
        }

        public AsyncResultSource<string> ResultSource { get; }

        public override async Task ResumeAsync()
        {
            await base.ResumeAsync();
            try
            {
                // A null geozone means create mode: a new zone with no id, an empty name, SMS and
                // active on, centred on the car. The page resumes twice on appearing (its base and
                // itself); the first zone made stays, the one the map is then drawn from.
                if (_geozone == null)
                {
                    // If this throws, the error is handled below and _geozone stays null;
                    // SaveGeozone then stops at the empty-name check because GeozoneName is null.
                    var position = await _geoProvider.GetCurrentDevicePosition(CancellationToken.None);
                    _geozone ??= new Geozone(id: null,
                        string.Empty,
                        _activeDevice.ProviderAccountId,
                        GetDefaultBound(new Coordinate(position.Latitude, position.Longitude)),
                        isSms: true,
                        isActive: true);
                }
            }
            catch (NoInternetConnectionException) { }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
                _toastPresenter.ShowToast(e.Message);
            }
        }

        public string GeozoneName
        {
            get => _geozone?.Name;
            set
            {
                // Without a zone, the rename is dropped but the change notification is still
                // raised.
                _geozone?.Rename(value);
                OnPropertyChanged(nameof(GeozoneName));
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public AsyncCommand SaveGeozoneCommand { get; set; }

        async Task SaveGeozone(CancellationToken cancellationToken)
        {
            // The name must be non-empty and contain only ASCII letters and digits. "Garage2"
            // passes, while "Garage 2" and "Büro" are rejected with a toast and nothing is saved.
            if (string.IsNullOrEmpty(GeozoneName))
            {
                _toastPresenter.ShowToast(Strings.GeozoneNameRequiredMessage);
                return;
            }
            Regex regex = new Regex("^[0-9A-Za-z]+$");
            if (!regex.IsMatch(GeozoneName))
            {
                _toastPresenter.ShowToast(Strings.GeozoneNameInvalidMessage);
                return;
            }

            IsLoading = true;
            try
            {
                // A non-empty Id marks a zone that already exists at the provider; create mode
                // builds the zone with a null id, so it goes to CreateGeozone.
                if (!string.IsNullOrEmpty(_geozone.Id))
                {
                    await _geoProvider.UpdateGeozone(_geozone, cancellationToken);
                    // The result is set before the page closes, so the list page's awaited
                    // OpenViewModelAsync<string> receives this message.
                    ResultSource.SetResult(Strings.GeozoneUpdatedMessage);
                }
                else
                {
                    await _geoProvider.CreateGeozone(_geozone, cancellationToken);
                    ResultSource.SetResult(Strings.GeozoneCreatedMessage);
                }
                await _viewModelPresenter.CloseViewModelAsync(this, true);
            }
            catch(Exception e)
            {
                _log.Error($"Save geozoe: Failed, {e.Message}.");
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsLoading = false;
            }   
        }

        public AsyncCommand NavigateToCarCommand { get; set; }

        async Task NavigateToCar(CancellationToken ct)
        {
            // Builds a fresh default-size rectangle around the car's current position and
            // publishes it through MessagingCenter under the class name; _geozone itself is not
            // changed here.
            var position = await _geoProvider.GetCurrentDevicePosition(ct);
            var points = GetDefaultBound(new Coordinate(position.Latitude, position.Longitude));
            MessagingCenter.Instance.Send(this, nameof(GeozonePageViewModel), points);
        }

        public AsyncCommand SetupGeozoneCommand { get; set; }

        private async Task NavigateToGeozoneSetup(CancellationToken ct)
            => await _viewModelPresenter.OpenViewModelAsync(typeof(GeozoneSetupPageViewModel),
                ct,
                new NamedParameter("geozone", _geozone));

        public Coordinate[] Points => _geozone?.Points;

        /// <summary>
        /// Moves the rectangle so its centre lands on newCenter while keeping its size. For
        /// example, corners (10, 20) and (10.02, 20.02) have centre (10.01, 20.01) and offsets of
        /// -0.01 and +0.01 each way, so newCenter (50, 30) gives (49.99, 29.99) and (50.01, 30.01).
        /// The method expects at least two points and writes the results back through Points.
        /// </summary>
        public void ReplaceGeozone(Coordinate newCenter)
        {
            if (Points == null)
            {
                return;
            }

            Bounds bounds = new Bounds(new Position(Points[0].Latitude, Points[0].Longitude), new Position(Points[1].Latitude, Points[1].Longitude));
            Position delta = bounds.Center;

            Position leftBottom = new Position(Points[0].Latitude, Points[0].Longitude) - delta;
            Position rightTop = new Position(Points[1].Latitude, Points[1].Longitude) - delta;
            Points[0].Latitude = newCenter.Latitude + leftBottom.Latitude;
            Points[0].Longitude = newCenter.Longitude + leftBottom.Longitude;

            Points[1].Latitude = newCenter.Latitude + rightTop.Latitude;
            Points[1].Longitude = newCenter.Longitude + rightTop.Longitude;
        }

        const double DEFAULT_COORDINATE_DIFF = 0.01;
        /// <summary>
        /// Makes a square 0.01 degree to each side of the centre: centre (50, 30) gives (49.99,
        /// 29.99) as the first corner and (50.01, 30.01) as the second.
        /// </summary>
        Coordinate[] GetDefaultBound(Coordinate center)
        {
            return new[]
            {
                new Coordinate(center.Latitude - DEFAULT_COORDINATE_DIFF, center.Longitude - DEFAULT_COORDINATE_DIFF),
                new Coordinate(center.Latitude + DEFAULT_COORDINATE_DIFF, center.Longitude + DEFAULT_COORDINATE_DIFF)
            };
        }
    }
}
