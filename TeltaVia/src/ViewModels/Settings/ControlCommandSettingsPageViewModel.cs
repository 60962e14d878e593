/*
 * Builds the list of command groups for the active device, each carrying an icon and a
 * quick-access toggle, and allows at most five groups to be marked for quick access. Loading
 * happens only when a device id is set: groups and commands come from the caching provider, and a
 * group is kept only if at least one of its commands is visible. Every group view model calls
 * QuickAccessChanged when it is toggled, which disables the unmarked groups once five are marked.
 * The view model also exposes a provider flag copied from App and a preference-backed setting that
 * defaults to true.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Helpers;
using TeltaVia.Models.Commands;
using TeltaVia.Services.Control.CommandsProvider;
using TeltaVia.Services.Device;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Settings
{
    public class ControlCommandSettingsPageViewModel : BasePageViewModel
    {
        private readonly ICachingCommandProvider _cachingCommandProvider;
        private readonly IToastPresenter _toastPresenter;
        private readonly IActiveDevice _activeDevice;

        /// <summary>
        /// Once this many groups are marked, the unmarked groups are disabled.
        /// </summary>
        private const int GroupCommandLimitation = 5;

        public ControlCommandSettingsPageViewModel(ICachingCommandProvider cachingCommandProvider, IToastPresenter toastPresenter, IActiveDevice activeDevice)
        {
            _cachingCommandProvider = cachingCommandProvider;
            _toastPresenter = toastPresenter;
            _activeDevice = activeDevice;
        }

        public override async Task InitializeAsync(CancellationToken ct)
        {
            IsLoading = true;
            try
            {
                // With no active device, GroupsCommand stays as it was, which is null on the first
                // load.
                if (_activeDevice.DeviceId != null)
                {
                    IsProviderMagicSystems = App.IsProviderMagicSystems;

                    var commandGroups = await _cachingCommandProvider.GetGroupCommandsAsync(ct);
                    var commands = (await _cachingCommandProvider.GetCommandsAsync(ct)).ToList();
                    var groupsCommand = new ObservableCollection<GroupCommandViewModel>();

                    foreach (var group in commandGroups)
                    {
                        // A group whose commands are all hidden is left out, e.g. a group with two
                        // commands where both have Visible false.
                        if (commands.Any(c => c.Visible && c.GroupId == group.Key))
                        {
                            var viewModel = group.ToViewModel(QuickAccessChanged);
                            // The icon comes from the group's first command even if that command
                            // is hidden, so a group with a hidden first command and a visible
                            // second one shows the hidden command's icon.
                            viewModel.Icon = commands.FirstOrDefault(c => c.GroupId == group.Key)?.FlatIcon;

                            groupsCommand.Add(viewModel);
                        }
                    }

                    GroupsCommand = new ObservableCollection<GroupCommandViewModel>(groupsCommand);

                    // The limit is applied once after loading so the initial state is already
                    // consistent; if five groups are already marked, the others start disabled.
                    EnshureGroupsLimitations(GroupsCommand);
                }
            }
            catch (Exception ex)
            {
                // On failure the user sees the message as a toast and GroupsCommand keeps its
                // previous value.
                _toastPresenter.ShowToast(ex.Message);
                _log.Error(ex.Message, ex);
            }
            finally
            {
                IsLoading = false;
                // Sits in finally so base initialization runs even after an error or when no
                // device is set.
                await base.InitializeAsync(ct);
            }
        }

        private ObservableCollection<GroupCommandViewModel> _groupsCommand;
        public ObservableCollection<GroupCommandViewModel> GroupsCommand
        {
            get => _groupsCommand;
            set
            {
                _groupsCommand = value;
                OnPropertyChanged();
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        private bool _isProviderMagicSystems;
        public bool IsProviderMagicSystems
        {
            get => _isProviderMagicSystems;
            set
            {
                _isProviderMagicSystems = value;
                OnPropertyChanged();
            }
        }

        public bool IsLongSMSShortInternet
        {
            // The value is stored in preferences under the property's name and defaults to true
            // when it has never been set; this property raises no change notification.
            get => PreferencesHelper.GetProperty(nameof(IsLongSMSShortInternet), true);
            set => PreferencesHelper.SetProperty(nameof(IsLongSMSShortInternet), value);
        }

        #region -- Private helpers --

        private int CountCheckedGroups(ObservableCollection<GroupCommandViewModel> groups)
        {
            if (groups == null || groups.Count == 0)
                return 0;

            return groups.Count(group => group.IsQuickAccess);
        }

        private void DisableGroups(ObservableCollection<GroupCommandViewModel> groups, bool disableOption)
        {
            if (groups == null || groups.Count == 0)
                return;

            foreach (var group in groups)
            {
                if (!group.IsQuickAccess)
                    group.IsDisabled = disableOption;
            }
        }

        private void QuickAccessChanged()
        {
            EnshureGroupsLimitations(GroupsCommand);
        }

        private void EnshureGroupsLimitations(ObservableCollection<GroupCommandViewModel> groups)
        {
            // Uses >=, so marking the fifth group (5 >= 5) disables all the unmarked ones.
            DisableGroups(groups, CountCheckedGroups(groups) >= GroupCommandLimitation);
        }
        #endregion
    }
}
