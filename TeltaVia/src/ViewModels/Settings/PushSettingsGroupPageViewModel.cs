/*
 * Loads the current user's push-notification settings for the active device when the page resumes
 * and saves them back when it pauses. RefreshAsync asks the caching provider for the list, reading
 * from cache when offline, and publishes it sorted by Order. PauseAsync runs SaveSettingsCommand,
 * which sends the items only when online and non-empty. Failures are shown as a toast and logged
 * rather than rethrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Extensions;
using TeltaVia.Models.Settings;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Settings;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;
namespace TeltaVia.ViewModels.Settings
{


    public class PushSettingsGroupPageViewModel
        : BasePageViewModel
    {
        // services
        private readonly ICachingPushSettingsProvider _cachingPushSettingsProvider;

        private readonly IToastPresenter _toastPresenter;
        private readonly ICurrentUser _currentUser;

        private readonly IActiveDevice _activeDevice;

        // data
        private ObservableCollection<PushSettingsItem> _pushSettings;

        /// <summary>
        /// True only while RefreshAsync is fetching.
        /// </summary>
        private bool _isLoading = false;

        public PushSettingsGroupPageViewModel(ICachingPushSettingsProvider cachingPushSettingsProvider, IToastPresenter toastPresenter, ICurrentUser currentUser, IActiveDevice activeDevice)
        {
            _cachingPushSettingsProvider = cachingPushSettingsProvider;
            _toastPresenter = toastPresenter;
            _currentUser = currentUser;
            _activeDevice = activeDevice;
            // The command passes its cancellation token through SaveSettingsAsync to the provider.
            SaveSettingsCommand = new AsyncCommand(SaveSettingsAsync);
        }

        public override async Task ResumeAsync()
        {
            try
            {
                await RefreshAsync();
            }
            catch (Exception ex)
            {
                _toastPresenter.ShowToast(ex.Message);
                _log.Error(ex.Message, ex);
            }
            // Runs whether or not the refresh failed.
            await base.ResumeAsync();
        }

        private async Task RefreshAsync()
        {
            try
            {
                IsLoading = true;
                // No token source exists here, so this fetch cannot be cancelled.
                var ct = CancellationToken.None;
                var settings = await _cachingPushSettingsProvider.GetPushSettings(
                    _currentUser.UserId,
                    _activeDevice.DeviceId,
                    ct,
                    getFromCache: !HasInternetConnection);

                if (settings == null)
                {
                    // A null result keeps the previous list; the finally block still clears
                    // IsLoading.
                    return;
                }

                // Assigning a new collection raises the property change; items with Order 3, 1, 2
                // appear as 1, 2, 3.
                PushSettings = new ObservableCollection<PushSettingsItem>(settings.OrderBy(s => s.Order));
            }
            catch (Exception ex)
            {
                _toastPresenter.ShowToast(ex.Message);
                _log.Error(ex.Message, ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public override async Task PauseAsync()
        {
            // Pausing is the save point, so edits made on the page are sent when it is left.
            SaveSettingsCommand.Execute(null);
            await base.PauseAsync();
        }



        public ObservableCollection<PushSettingsItem> PushSettings
        {
            get => _pushSettings;
            set
            {
                _pushSettings = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }


        public AsyncCommand SaveSettingsCommand { get; set; }

        private async Task SaveSettingsAsync(CancellationToken ct)
        {
            try
            {
                // Offline, nothing is saved and no message is shown.
                if (!HasInternetConnection)
                {
                    return;
                }

                // Skips saving when the list was never loaded or is empty.
                if (PushSettings == null || PushSettings.Count == 0)
                {
                    return;
                }

                // ToArray passes a snapshot of the current items.
                await _cachingPushSettingsProvider.SavePushSettings(_currentUser.UserId, _activeDevice.DeviceId, PushSettings.ToArray(), ct);
            }
            catch (Exception ex)
            {
                _toastPresenter.ShowToast(ex.Message);
                _log.Error(ex.Message, ex);
            }
        }
    }
}
