/*
 * A tabbed home page that, on first appearance, resolves its services from the IoC container,
 * sends the user to login or PIN authentication when needed, synchronizes the active device,
 * starts the view model and subscribes to tab-switch messages. OnAppearing stops overlapping runs
 * with a flag and calls Initialize once. On each appearance with no active device, it routes to
 * the observable objects view. Messages from the app that carry a page type switch CurrentPage to
 * the child tab of exactly that type.
 */
using Autofac;
using FluentValidation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Effects;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Models.Messages;
using TeltaVia.Services;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePage : TabbedPage
    {
        /// <summary>
        /// These services are resolved in Initialize, so they are null until the first OnAppearing
        /// has reached it.
        /// </summary>
        private ICurrentUser _currentUser;
        private IActiveDevice _activeDevice;
        private IRouter _router;
        private IToastPresenter _toastPresenter;

        /// <summary>
        /// Initialize runs at most once per page instance; later appearances route to the
        /// objects view only while no device is active.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Set before the first await, so an OnAppearing that arrives while an earlier one is
        /// suspended returns at once.
        /// </summary>
        private bool _onAppearingExecuting;

        public HomePage ()
		{
			InitializeComponent ();
		}

        public HomePageViewModel ViewModel
        {
            get
            {
                // Null while BindingContext is unset or holds another type.
                return BindingContext as HomePageViewModel;
            }
        }

        /// <summary>
        /// Because this is async void, every exception is caught here and written to debug output,
        /// and the flag is reset so later appearances can run.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Если вызов уже выполняется, то прерываем выполнение метода
                // и сразу же возвращаем управление пользователю
                if (_onAppearingExecuting)
                {
                    return;
                }
                else
                {
                    _onAppearingExecuting = true;
                }

                if (!_initialized)
                {
                    _initialized = true;

                    // Passes CancellationToken.None, so this initialization is never cancelled.
                    await Initialize(CancellationToken.None);
                }

                // Это нужно для того, чтобы страница не залипала
                if (_activeDevice.DeviceId == null)
				{
                    // Only with no active device yet: the objects page then routes to type selection.
                    await Task.Delay(100);
                    await _router.RouteAsync(Routes.ObservableObjects(), CancellationToken.None);
				}

                // Это нужно для того, чтобы страница не залипала
                await Task.Delay(100);

                // Cleared only after the final delay, so appearances during that delay are
                // ignored.
                _onAppearingExecuting = false;
            }
            catch (Exception exc)
            {
                _onAppearingExecuting = false;
                System.Diagnostics.Debug.WriteLine(exc);
                
            }
        }

        private async Task Initialize(CancellationToken ct)
        {
            var container = IoC.Container;

            _currentUser = container.Resolve<ICurrentUser>();
            _activeDevice = container.Resolve<IActiveDevice>();
            _router = container.Resolve<IRouter>();
            _toastPresenter = container.Resolve<IToastPresenter>();

            // The login route is awaited and initialization then goes on to the checks and
            // synchronization below.
            if (_currentUser.IsFirstRun)
            {
                await _router.RouteToLoginAsync();
            }

            if (!_currentUser.IsPhoneNumberConfirmed)
            {
                await _router.RouteToLoginAsync();
            }

            // PIN authentication applies only after the first run, since a first run has already
            // routed to login.
            if (!_currentUser.IsFirstRun && _currentUser.IsAltAuthByPin)
            {
                await AuthenticateUser();
            }

            try
			{
				// PreferCache lets synchronization use cached device data where the service has
				// it.
				await _activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.PreferCache, cancellationToken: ct);
			}
			catch (NoInternetConnectionException)
			{
				// On either failure a toast is shown and Initialize returns, so the view model is
				// not started and no tab-switch subscription is made.
				_toastPresenter.ShowToast("Нет связи при получении списка объектов и устройств");
				return;
			}
			catch (Exception)
			{
				_toastPresenter.ShowToast("Ошибка при получении списка объектов и устройств");
				return;
			}
			finally
			{
				// Runs on success and on both early returns, so IsFirstRun is cleared whichever
				// way synchronization ends.
				_currentUser.IsFirstRun = false;
			}

			// Это нужно для того, чтобы страница не залипала
			if (ViewModel == null)
			{
                // A single 100 ms wait for the binding context; if it is still null, Start is
                // skipped.
                await Task.Delay(100, ct);
            }

            if (ViewModel != null)
            {
                await ViewModel.Start(ct);
            }

			// Only messages sent by App.Current are handled, and the handler stays registered for
			// the page's lifetime.
			MessagingCenter.Instance.Subscribe<App, HomePageRouteMessage>(this, nameof(HomePageRouteMessage), (app, message) =>
			{
                // Compares runtime types exactly, so a tab whose type is a subclass of
                // RoutePageType does not match.
                Page page = Children.FirstOrDefault(page => page.GetType() == message.RoutePageType);

                if (page == null)
				{
                    return;
                }

                CurrentPage = page;
            }, App.Current);
        }

        private async Task AuthenticateUser()
        {
            // Resolves the router from the container again rather than using the field.
            await IoC.Container.Resolve<IRouter>().RouteToAltAuthAsync("Authentication").ConfigureAwait(false);
        }
    }
}
