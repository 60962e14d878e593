/*
 * Loads the visible commands from the caching provider into a bindable list and lets the user mark
 * at most four of them for quick access. Each command view model is built with QuickAccessChanged
 * as its callback, so every toggle recounts the marked commands, disables the unmarked ones once
 * the limit is reached, and asks the app-actions service to update the app actions. RefreshAsync
 * clears the provider's cache only after the first load has finished, so the first load may use
 * cached commands while later refreshes fetch them again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.Commands;
using TeltaVia.Services.AppActions;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Control.CommandsProvider;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.Common;
using Xamarin.Essentials;

namespace TeltaVia.ViewModels.Settings
{
    public class AppActionsSettingsPageViewModel : BasePageViewModel
    {
        private readonly ICachingCommandProvider _cachingCommandProvider;
        private readonly IAppActionsService _appActionsService;

        /// <summary>
        /// Set only after the first RefreshAsync finishes; until then RefreshAsync leaves the
        /// provider's cache untouched.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Maximum number of quick-access commands; reaching it disables every unmarked command.
        /// </summary>
        private const int CommandLimitation = 4;

        public AppActionsSettingsPageViewModel(ICachingCommandProvider cachingCommandProvider, IAppActionsService appActionsService)
        {
            _cachingCommandProvider = cachingCommandProvider;
            _appActionsService = appActionsService;

            RefreshCommand = new AsyncCommand(RefreshAsync, CanRefresh);
        }

        public override Task InitializeAsync(CancellationToken ct)
        {
            // The continuation runs whether the refresh succeeded or failed, and it sets the flag
            // through the main thread; if ct is cancelled before it starts, the continuation is
            // skipped and the flag stays false.
            return RefreshAsync(ct).ContinueWith(task =>
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _isInitialized = true;
                });
            }, ct);
        }

        private ObservableCollection<CommandViewModel> _commands;
        public ObservableCollection<CommandViewModel> Commands
        {
            get => _commands;
            set
            {
                _commands = value;
                OnPropertyChanged();
            }
        }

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
            // CanRefresh returns false while this is true; the finally block resets it even when
            // loading throws.
            IsRefreshViewLoading = true;

            try
            {
                if (_isInitialized)
                {
                    // Dropping the cache makes the GetCommandsAsync call below fetch the commands
                    // again instead of reusing the earlier result.
                    _cachingCommandProvider.ClearCache();
                }
                // The lines after this continue on the captured context, so bound properties change on the UI thread.
                var commands = (await _cachingCommandProvider.GetCommandsAsync(ct)).Where(command => command.Visible);
                // A new collection replaces the old one, so the page rebinds once; each view model
                // gets QuickAccessChanged to call when its quick-access state changes.
                Commands = new ObservableCollection<CommandViewModel>(commands.Select(command => command.ToViewModel(QuickAccessChanged)));
            }
            finally
            {
                IsRefreshViewLoading = false;
            }
        }

        private void QuickAccessChanged()
        {
            // With four marked, the unmarked commands become disabled; unmarking one leaves three,
            // so they are all enabled again.
            EnshureGroupsLimitations(Commands);

            _appActionsService.UpdateAppActions(CancellationToken.None);
        }

        private void EnshureGroupsLimitations(ObservableCollection<CommandViewModel> groups)
        {
            // The limit uses >=, so the fourth mark (4 >= 4) already disables the rest, and no
            // fifth command can be marked.
            DisableCommands(groups, CountCheckedCommands(groups) >= CommandLimitation);
        }

        #endregion

        #region -- Private helpers --

        private int CountCheckedCommands(ObservableCollection<CommandViewModel> groups)
        {
            if (groups == null || groups.Count == 0)
                return 0;

            return groups.Count(group => group.IsQuickAccess);
        }

        private void DisableCommands(ObservableCollection<CommandViewModel> groups, bool disableOption)
        {
            if (groups == null || groups.Count == 0)
                return;

            foreach (var group in groups)
            {
                // Marked commands are never disabled, so the user can always unmark one to free a
                // slot.
                if (!group.IsQuickAccess)
                    group.IsDisabled = disableOption;
            }
        }

        #endregion
    }
}
