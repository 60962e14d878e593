/*
 * Shows the account's geozones as a list and handles opening, creating and deleting them. Every
 * path that can change the zones ends in RefreshGeozones, which reloads the whole list from the
 * caching geo provider and recomputes IsLoading and HasData for the view. Opening and creating
 * both go through the geozone page and wait for its string result, which is shown as a toast. The
 * three item commands are enabled only while HasInternetConnection is true and are re-evaluated
 * when connectivity changes.
 */
using Autofac;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Models.Geo;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Geo;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Maps
{
    public class GeozoneListPageViewModel : BasePageViewModel
    {
        private readonly ICachingGeoProvider _geoProvider;
        private readonly IToastPresenter _toastPresenter;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IUserInteraction _userInteraction;

        public GeozoneListPageViewModel(ICachingGeoProvider geoProvider,
            IToastPresenter toastPresenter,
            IViewModelPresenter viewModelPresenter,
            IUserInteraction userInteraction)
        {
            _geoProvider = geoProvider;
            _toastPresenter = toastPresenter;
            _viewModelPresenter = viewModelPresenter;
            _userInteraction = userInteraction;

            SelectGeozoneCommand = new AsyncCommand<Geozone>(SelectGeozone, CanExecute);
            // Create runs the same handler as select; the geozone page treats a null geozone as a
            // new zone, so the command's argument is what decides between create and edit.
            CreateGeozoneCommand = new AsyncCommand<Geozone>(SelectGeozone, CanExecute);
            DeleteGeozoneCommand = new AsyncCommand<Geozone>(DeleteGeozone, CanExecute);
            // Refresh has no CanExecute, so it stays available offline; a
            // NoInternetConnectionException from the provider is then swallowed without a toast.
            RefreshGeozonesCommand = new AsyncCommand(RefreshGeozones);
        }

        /// <summary>
        /// The geozone argument is ignored, so availability depends only on connectivity.
        /// </summary>
        private bool CanExecute(Geozone arg) => HasInternetConnection;

        public override async Task InitializeAsync(CancellationToken ct)
            => await RefreshGeozones(ct);

        public override async void OnConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            base.OnConnectivityChanged(sender, e);
            // The 2 s pause runs before the command states are re-read and before any reload;
            // because the handler is async void, the event source regains control at this await.
            await Task.Delay(2000);
            SelectGeozoneCommand.ChangeCanExecute();
            CreateGeozoneCommand.ChangeCanExecute();
            DeleteGeozoneCommand.ChangeCanExecute();
            if (HasInternetConnection)
            {
                await RefreshGeozones(CancellationToken.None);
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

        private bool _hasData;
        public bool HasData
        {
            get => _hasData;
            set
            {
                _hasData = value;
                OnPropertyChanged(nameof(HasData));
            }
        }

        private ObservableCollection<Geozone> _geozones;
        public ObservableCollection<Geozone> Geozones
        {
            get => _geozones;
            set
            {
                _geozones = value;
                OnPropertyChanged(nameof(Geozones));
            }
        }

        public AsyncCommand SelectGeozoneCommand { get; set; }

        public async Task SelectGeozone(Geozone geozone, CancellationToken ct)
        {
            // The geozone page hands back a string through its result source; a null or empty
            // result, such as closing without saving, gives no toast.
            var result = await _viewModelPresenter.OpenViewModelAsync<string>(typeof(GeozonePageViewModel),
                ct,
                new NamedParameter(nameof(geozone), geozone));
            if (!string.IsNullOrEmpty(result))
            {
                _toastPresenter.ShowToast(result);
            }
            // The list is reloaded whatever the page returned.
            await RefreshGeozones(ct);
        }

        public AsyncCommand CreateGeozoneCommand { get; set; }
        public AsyncCommand DeleteGeozoneCommand { get; set; }

        async Task DeleteGeozone(Geozone geozone, CancellationToken ct)
        {
            try
            {
                var confirm = await _userInteraction.ShowConfirmationAsync(
                        string.Format(Strings.DeleteGeozoneConfirmationTemplate, geozone.Name),
                        Strings.DeleteGeozoneConfirmationTitle,
                        Strings.OkText,
                        Strings.CancelText);
                // If the dialog is cancelled, nothing is deleted, but the finally block still
                // clears IsLoading.
                if (confirm)
                {
                    IsLoading = true;
                    // The zone to delete is identified by both its id and its provider account id.
                    await _geoProvider.DeleteGeozone(geozone.Id, geozone.ProviderAccountId, ct);
                    _toastPresenter.ShowToast(Strings.GeozoneDeletedMessage);
                    // The nested refresh sets and clears IsLoading itself, and the outer finally
                    // clears it once more afterwards.
                    await RefreshGeozones(ct);
                }
            }
            catch (NoInternetConnectionException) { }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public AsyncCommand RefreshGeozonesCommand { get; set; }

        async Task RefreshGeozones(CancellationToken ct)
        {
            try
            {
                // HasData is cleared before the load starts and is recomputed only in the finally
                // block.
                HasData = false;
                IsLoading = true;
                var geozones = await _geoProvider.GetGeozones(ct);
                Geozones = new ObservableCollection<Geozone>(geozones);
            }
            catch (NoInternetConnectionException) { }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsLoading = false;
                // After a failed load, Geozones still holds the previous collection, so HasData
                // reflects it. For example, 3 zones loaded earlier plus a network error now gives
                // HasData true. Before any successful load, Geozones is null and HasData is false.
                HasData = Geozones != null && Geozones.Count > 0;
                OnPropertyChanged(nameof(RefreshGeozones));
            }
        }
    }
}
