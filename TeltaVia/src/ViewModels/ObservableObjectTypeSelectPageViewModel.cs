/*
 * Backs a page where the user picks a type of observable object to create, and reports completion
 * through a boolean result source. Picking a type routes to the creation page, waits for it to
 * return, then runs the same close path as the close command. Closing depends on whether an active
 * device exists. With one, the page sets its result and closes. Without one, the user is asked to
 * confirm, and the false-answer branch logs out, routes to login and then closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using static TeltaVia.Extensions.ViewModelPresenterExtensions;

namespace TeltaVia.ViewModels
{
    public sealed class ObservableObjectTypeSelectPageViewModel : BaseViewModel, IResultPageViewModel<bool>
    {
        /// <summary>
        /// Awaited by whoever opened this page. It is set to true only on the two closing paths in
        /// CloseAsync, so a true answer to the confirmation leaves it unset.
        /// </summary>
        public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

        private readonly IToastPresenter _toastPresenter;
        private readonly IRouter _router;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IActiveDevice _activeDevice;
        private readonly IUserInteraction _userInteraction;
        private readonly IUserService _userService;


        public ObservableObjectTypeSelectPageViewModel(
            IToastPresenter toastPresenter,
            IRouter router,
            IViewModelPresenter viewModelPresenter,
            IActiveDevice activeDevice,
            IUserInteraction userInteraction,
            IUserService userService)
        {
            _toastPresenter = toastPresenter;
            _router = router;
            _viewModelPresenter = viewModelPresenter;
            _activeDevice = activeDevice;
            _userInteraction = userInteraction;
            _userService = userService;

            CloseCommand = new AsyncCommand(CloseAsync, CanClose);
            RouteToObjectNewCommand = new AsyncCommand<string>(RouteToObjectNewAsync, CanRouteToObjectNew);
        }


        public AsyncCommand CloseCommand { get; }
        private bool CanClose() => true;
        private async Task CloseAsync(CancellationToken ct)
        {
            // With an active device the result is set before closing, so the opener's await
            // completes first. If ct is cancelled during the 50 ms delay, Task.Delay throws and
            // the page stays open with its result already set.
            if (_activeDevice.DeviceId != null)
            {
                ResultSource.SetResult(true);
                await Task.Delay(50, ct);
                await _viewModelPresenter.CloseViewModelAsync(this, false);
                return;
            }

            // The logout branch runs only when ShowConfirmationAsync returns false. A true return
            // falls through with no result set, and the page stays open without an active device.
            if (!await _userInteraction.ShowConfirmationAsync(Strings.EmptyActiveDeviceConfirmationText, Strings.WarningTitle, Strings.CancelText, Strings.LogoutTitle))
            {
                _userService.LogoutAsync();
                await Task.Delay(50, ct);
                // Routing to login happens before this page sets its result and closes itself.
                await _router.RouteAsync(Routes.Login(), ct);
                await Task.Delay(50, ct);
                ResultSource.SetResult(true);
                await _viewModelPresenter.CloseViewModelAsync(this, false);
            }
        }
        

        public AsyncCommand<string> RouteToObjectNewCommand { get; }
        private bool CanRouteToObjectNew(string type) => true;
        private async Task RouteToObjectNewAsync(string type, CancellationToken ct)
        {
            try
            {
                _log.Trace("RouteToObjectNewAsync: Started.");
            
                // The bool returned by the creation page is ignored. Whatever it reports, this
                // page then runs CloseAsync, whose device check picks between a plain close and
                // the logout prompt.
                await _router.RouteAsync<bool>(Routes.ObservableObjectsNew(type), ct);
                await CloseAsync(ct);
            
                _log.Debug("RouteToObjectNewAsync: Finished.");
            }
            catch (Exception e)
            {
                // Failures from routing or from CloseAsync, including cancellation, end here as a
                // log entry and a toast rather than leaving the command.
                _log.Error($"RouteToObjectNewAsync: Failed, {e.Message}.");
                _toastPresenter.ShowToast(e.Message);
            }
        }
    }
}
