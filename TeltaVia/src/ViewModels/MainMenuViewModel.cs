/*
 * Drives the app's side menu: it holds the active vehicle's name and the list of menu entries, and
 * turns a tapped entry into either a route or a confirmed sign-out. InitializeAsync fills both
 * from the injected active device once, and each later DeviceSelectedMessage from that device
 * refills them. SelectItemCommand passes the entry to SelectItemAsync, which hands its route to
 * NavigateToAsync; that method hides the menu through the messaging center and then asks the
 * router to open the route. NavigateToVehiclesCommand takes the same path with the vehicle list
 * route.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Models;
using TeltaVia.Extensions;
using TeltaVia.Messages;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TeltaVia.ViewModels
{
    /// <summary>
    /// Side menu: shows the active vehicle name and a list of entries rebuilt whenever another
    /// device is selected.
    /// </summary>
    public class MainMenuViewModel : BasePageViewModel
    {
        /// <summary>
        /// Services set once in the constructor; the messaging center both receives device changes
        /// and broadcasts the request to hide the menu.
        /// </summary>
        private readonly IRouter _router;
        private readonly IMessagingCenter _messagingCenter;
        private readonly IActiveDevice _activeDevice;
        private readonly IUserInteraction _userInteraction;
        private readonly IUserService _userService;

        /// <summary>
        /// Ids that tell entries apart; within this class only LogoutId is ever compared, the rest
        /// just label their entries.
        /// </summary>
        private const string SettingsId = "SettingsId";
        private const string GeozonesId = "GeozonesId";
        private const string CarsId = "CarsId";
        private const string AboutId = "AboutId";
        private const string LogoutId = "LogoutId";
        private const string StatsId = "StatsId";
        private const string SimCardServicesId = "SimCardServicesId";
        private const string DrivingScoreId = "DrivingScoreId";

        /// <summary>
        /// Backing fields for the bound properties; both stay null until InitializeAsync or a
        /// device message sets them.
        /// </summary>
        private string _vehicleName;
        private List<MainMenuItemViewModel> _items;

        public MainMenuViewModel(IRouter router,
                                 IMessagingCenter messagingCenter,
                                 IActiveDevice activeDevice,
                                 IUserInteraction userInteraction,
                                 IUserService userService)
        {
            _router = router;
            _messagingCenter = messagingCenter;
            _activeDevice = activeDevice;
            _userInteraction = userInteraction;
            _userService = userService;

            // Only DeviceSelectedMessage sent by the injected active device instance is handled.
            messagingCenter.Subscribe<IActiveDevice, DeviceSelectedMessage>(this, "DeviceSelectedMessage", OnDeviceSelected, activeDevice);

            // CanNavigateToVehicles and CanSelectItem return true on every call, so this view
            // model never disables either command.
            NavigateToVehiclesCommand = new AsyncCommand(NavigateToVehiclesAsync, CanNavigateToVehicles);

            SelectItemCommand = new AsyncCommand<MainMenuItemViewModel>(SelectItemAsync, CanSelectItem);
        }

        /// <summary>
        /// Items is set to null first so the bound list sees a change even if the rebuilt list
        /// looks the same.
        /// </summary>
        private void OnDeviceSelected(IActiveDevice activeDevice, DeviceSelectedMessage message)
        {
            // The name is read from the message sender, which the subscription limits to the
            // injected instance, so it matches _activeDevice.ObjectName.
            VehicleName = activeDevice.ObjectName;
            Items = null;
            Items = GetMenuItems();
        }

        public override async Task InitializeAsync(CancellationToken ct)
        {
            // Name and items are set before the base initialization is awaited, so the menu
            // already has content while that runs.
            VehicleName = _activeDevice.ObjectName;
            Items = GetMenuItems();
            await base.InitializeAsync(ct);
        }

        /// <summary>
        /// Fixed entries come first, then geozones for the two listed providers only, then reports
        /// always last. Logout has no route and is handled by Id.
        /// </summary>
        private List<MainMenuItemViewModel> GetMenuItems()
        {
            // A new list is built on each call, so every refresh hands the binding a fresh
            // instance. Example: with neither provider flag set the list has seven entries ending
            // in Logout then Reports; with either flag set it has eight, with Geozones between
            // Logout and Reports.
            System.Collections.Generic.List<MainMenuItemViewModel> items = new System.Collections.Generic.List<MainMenuItemViewModel>();

            items.AddRange(new[]
            {
                new MainMenuItemViewModel
                {
                    Id = SettingsId,
                    IconPath = "\uF493",
                    Route = Routes.Settings(),
                    Title = Strings.SettingsTitle
                },
                new MainMenuItemViewModel()
                {
                    Id = CarsId,
                    IconPath = "\uF10B",
                    Route = Routes.ObservableObjects(),
                    Title = Strings.CarsTitle
                },
                new MainMenuItemViewModel()
                {
                    Id = SimCardServicesId,
                    IconPath = "\uF1B1",
                    Route = Routes.SimCardServices(),
                    Title = Strings.SimCardServicesPageTitle
                },
                new MainMenuItemViewModel()
                {
                    Id = DrivingScoreId,
                    IconPath = "\uF4C5",
                    Route = "teltavia://drivingscore",
                    Title = Strings.DrivingScoreTitle
                },
                new MainMenuItemViewModel()
                {
                    Id = AboutId,
                    IconPath = "\uF11D",
                    Route = Routes.About(),
                    Title = Strings.AboutTitle
                },
                new MainMenuItemViewModel()
                {
                    Id = LogoutId,
                    IconPath = "\uF206",
                    Route = null,
                    Title = Strings.LogoutTitle
                }
            });
            // Either provider flag is enough; with both false the geozones entry is left out of
            // the list entirely rather than shown disabled.
            if (App.IsProviderMagicSystems
               || App.IsProviderPandora)

            {
                items.Add(new MainMenuItemViewModel()
                {
                    Id = GeozonesId,
                    IconPath = "\uF34E",
                    Route = "teltavia://geozones",
                    Title = Strings.GeozonesTitle
                });
            }
            items.Add(new MainMenuItemViewModel()
            {
                Id = StatsId,
                IconPath = "\uF128",
                Route = "teltavia://statsmenu",
                Title = Strings.ReportsTitle
            });

            return items;
        }

        public string VehicleName
        {
            get => _vehicleName;
            set
            {
                // Change notification is raised on every set, even when the value is unchanged.
                _vehicleName = value;
                OnPropertyChanged();
            }
        }

        public List<MainMenuItemViewModel> Items
        {
            get => _items;
            set
            {
                // No equality check here, so OnDeviceSelected's null-then-list pair produces two
                // notifications and the binding always rebuilds.
                _items = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read from app settings on each access; no change notification is raised for it.
        /// </summary>
        public string CopyrightAndSupport => AppSettings.CopyrightAndSupport;
        public AsyncCommand NavigateToVehiclesCommand { get; set; }

        private Task NavigateToVehiclesAsync(CancellationToken ct)
        {
            // Same route as the Cars entry, so this command and that entry lead to the same page
            // and both hide the menu first.
            return NavigateToAsync(Routes.ObservableObjects(), ct);
        }

        private bool CanNavigateToVehicles()
        {
            return true;
        }

        public AsyncCommand<MainMenuItemViewModel> SelectItemCommand { get; set; }

        private async Task SelectItemAsync(MainMenuItemViewModel menuItem, CancellationToken ct)
        {
            // Logout is recognised by Id, since its Route is null and cannot be navigated to.
            if (menuItem.Id == LogoutId)
            {
                await LogoutAsync(ct);
                return;
            }

            // Every other entry is routed by its Route string; routing errors are logged inside
            // NavigateToAsync, so this await does not throw from routing.
            await NavigateToAsync(menuItem.Route, ct);
        }

        private bool CanSelectItem(MainMenuItemViewModel menuItem)
        {
            return true;
        }

        /// <summary>
        /// The menu is hidden before routing starts. Failures are logged and swallowed, so callers
        /// never see them.
        /// </summary>
        private async Task NavigateToAsync(string route, CancellationToken ct)
        {
            try
            {
                _log.Trace("NavigateToAsync: Started.");
                // Sent before the router is awaited, so the menu closes even if routing later
                // fails or is cancelled.
                _messagingCenter.Send(this, "HideMainMenuMessage");

                await _router.RouteAsync(route, ct);

                _log.Debug("NavigateToAsync: Finished.");
            }
            catch (Exception ex)
            {
                // OperationCanceledException derives from Exception, so cancellation reported by
                // the router is logged here too rather than rethrown.
                _log.Error($"NavigateToAsync: Failed, {ex.Message}.", ex);
            }
        }

        /// <summary>
        /// Signs out only after the user confirms; cancel leaves everything unchanged.
        /// </summary>
        private async Task LogoutAsync(CancellationToken ct)
        {
            try
            {
                var isConfirm = await _userInteraction.ShowConfirmationAsync(
                    Strings.LogoutConfirmationText,
                    Strings.LogoutTitle,
                    Strings.OkText,
                    Strings.CancelText);

                if (isConfirm)
                {
                    // The logout task is not awaited; the short delay runs before routing to the
                    // login page. Errors from it are not caught here.
                    _userService.LogoutAsync();
                    // Task.Delay observes ct: if it is cancelled, the exception is caught below
                    // and the login route is never opened, although sign-out has already been
                    // started.
                    await Task.Delay(50, ct);
                    await NavigateToAsync(Routes.Login(), ct);
                }
            }
            catch (Exception ex)
            {
                // Errors from the confirmation dialog or the delay end here; navigation failures
                // never reach this catch because NavigateToAsync logs them itself.
                _log.Error($"Logout: Failed, {ex.Message}.", ex);
            }
        }
    }
}
