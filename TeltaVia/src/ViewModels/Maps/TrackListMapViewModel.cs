/*
 * Loads the tracks for CurrentDate from the caching geo provider, lists them, and opens a track
 * page when one is selected. ResumeAsync and PauseAsync keep IsActive in step with whether the
 * page is showing, and when connectivity returns while the page is showing, a reload is forced
 * through ResumeAsync. After a reload triggered by ResumeAsync, a tooltip page may be routed to
 * once. ShouldRefresh and _isRefreshing keep a second reload from starting through resume or the
 * command while one is running.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Models.Geo;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Geo;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.Tooltip;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Maps
{
    public class TrackListMapViewModel : BasePageViewModel
    {
        private readonly ICachingGeoProvider _geoProvider;
        private readonly IToastPresenter _toastPresenter;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly ITooltipControlService _tooltipControlService;
        private readonly IRouter _router;

        /// <summary>
        /// Cleared while a resume-driven reload runs and set again in RefreshAsync's finally block,
        /// so every later resume reloads; a resume that arrives mid-reload skips the reload.
        /// </summary>
        public bool ShouldRefresh { get; set; } = true;
        /// <summary>
        /// Only read when tracks are fetched, so a new date takes effect at the next reload.
        /// </summary>
        public DateTime CurrentDate { get; set; } = DateTime.Now;

        public TrackListMapViewModel(ICachingGeoProvider geoProvider,
            IToastPresenter toastPresenter,
            IViewModelPresenter viewModelPresenter,
            ITooltipControlService tooltipControlService,
            IRouter router)
        {
            _geoProvider = geoProvider;
            _toastPresenter = toastPresenter;
            _viewModelPresenter = viewModelPresenter;
            _tooltipControlService = tooltipControlService;
            _router = router;

            RefreshCommand = new AsyncCommand(RefreshAsync, CanRefresh);
            SelectTrackCommand = new AsyncCommand<Track>(SelectTrackAsync);
        }

        bool _isActive;
        /// <summary>
        /// A plain field with no change notification; only the connectivity handler reads it.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set => _isActive = value;
        }

        public override async Task ResumeAsync()
        {
            IsActive = true;
            if (ShouldRefresh)
            {
                ShouldRefresh = false;
                await RefreshAsync(CancellationToken.None);
                // The tooltip check runs only after a resume-driven reload, not after
                // RefreshCommand.
                await DoTooltipControl(CancellationToken.None);
            }
            await base.ResumeAsync();
        }

        public override async Task PauseAsync()
        {
            IsActive = false;
            await base.PauseAsync();
        }

        public override async void OnConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            base.OnConnectivityChanged(sender, e);
            // After a 2 s pause, the tracks reload only if the device is online and the page is
            // showing; losing the connection does nothing here.
            await Task.Delay(2000);
            if (HasInternetConnection)
            {
                if (IsActive)
                {
                    // Setting this makes ResumeAsync reload even if an earlier resume-driven
                    // reload is still running.
                    ShouldRefresh = true;
                    await ResumeAsync();
                }
            }
        }


        ObservableCollection<Track> _tracks;
        public ObservableCollection<Track> Tracks
        {
            get => _tracks;
            set
            {
                _tracks = value;
                OnPropertyChanged(nameof(Tracks));
            }
        }

        bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public AsyncCommand RefreshCommand { get; set; }

        private async Task RefreshAsync(CancellationToken ct)
        {
            try
            {
                IsLoading = true;
                // While this is set, CanRefresh returns false for RefreshCommand.
                _isRefreshing = true;
                Tracks = await GetTracks(ct);
            }
            catch (NoInternetConnectionException) { }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                _log.Error(e.Message);
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsLoading = false;
                // This is set back to true whether or not the load succeeded.
                ShouldRefresh = true;
                _isRefreshing = false;
            }
        }

        bool _isRefreshing;
        bool CanRefresh()
        {
            return !_isRefreshing;
        }

        public async Task<ObservableCollection<Track>> GetTracks(CancellationToken ct)
        {
            // The third argument is true when the device is offline. A null result becomes a null
            // Tracks, replacing the previous list.
            var tracks = await _geoProvider.GetTracksCached(CurrentDate, ct, !HasInternetConnection);
            return tracks != null ? new ObservableCollection<Track>(tracks) : null;
        }

        public AsyncCommand SelectTrackCommand { get; set; }

        async private Task SelectTrackAsync(Track track, CancellationToken ct)
        {
            // The track is passed as a plain parameter rather than as a NamedParameter.
            await _viewModelPresenter.OpenViewModelAsync(
                typeof(TrackPageViewModel),
                ct,
                track);
        }

        private async Task DoTooltipControl(CancellationToken ct)
        {
            if (!_tooltipControlService.NeedToShowTooltip(typeof(TrackListMapViewModel)))
            {
                return;
            }

            // ConfigureAwait(false) means everything after this wait, including TooltipHasShown,
            // may run off the UI thread.
            await Task.Delay(1000, ct).ConfigureAwait(false);
            var result = await _router
                .RouteAsync<bool>(Routes.TooltipTrackListPage(), ct)
                .ConfigureAwait(false);
            // The tooltip is marked as shown only when the route returns true; otherwise it is
            // offered again after the next resume-driven reload.
            if (result == true)
            {
                _tooltipControlService.TooltipHasShown(typeof(TrackListMapViewModel));
            }
        }
    }
}
