using TeltaVia.Api.Exceptions;
using TeltaVia.Api.Services;
using TeltaVia.Commands;
using TeltaVia.Extensions;
using TeltaVia.Messages;
using TeltaVia.Models;
using TeltaVia.Models.Messages;
using TeltaVia.Services.ApiClient;
using TeltaVia.Services.AppActions;
using TeltaVia.Services.Bluetooth;
using TeltaVia.Services.Bluetooth.Logger;
using TeltaVia.Services.CCode;
using TeltaVia.Services.Control.CommandExecutor;
using TeltaVia.Services.Control.CommandsProvider;
using TeltaVia.Services.ContactPicker;
using TeltaVia.Services.Device;
using TeltaVia.Services.Device.DrivingScore;
using TeltaVia.Services.Events.EventProvider;
using TeltaVia.Services.Geo;
using TeltaVia.Services.Lifecycle;
using TeltaVia.Services.Logging;
using TeltaVia.Services.Navigation;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.Presenter;
using TeltaVia.Services.SimCard;
using TeltaVia.Services.State;
using TeltaVia.Services.Settings;
using TeltaVia.Services.Stats;
using TeltaVia.Services.Storage.PermanentLocalSettings;
using TeltaVia.Services.Tooltip;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Styles.Sizes;
using TeltaVia.Views;
using TeltaVia.Views.Commands;
using TeltaVia.Views.Devices;
using TeltaVia.Views.DrivingScore;
using TeltaVia.Views.Events;
using TeltaVia.Views.Maps;
using TeltaVia.Views.Settings;
using TeltaVia.Views.Settings.Auth;
using TeltaVia.Views.SimCard;
using TeltaVia.Views.State;
using TeltaVia.Views.Stats;
using TeltaVia.Views.Tooltip;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MonkeyCache;
using MonkeyCache.FileStore;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Polly;
using Resource = TeltaVia.Resources.Strings;
using Polly.Retry;
using System.Collections.Generic;
using Plugin.FirebasePushNotification;
using System.Linq;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.Devices;
using TeltaVia.ViewModels.DrivingScore;
using TeltaVia.ViewModels.Events;
using TeltaVia.ViewModels.Maps;
using TeltaVia.ViewModels.Settings;
using TeltaVia.ViewModels.Settings.Auth;
using TeltaVia.ViewModels.SimCard;
using TeltaVia.ViewModels.State;
using TeltaVia.ViewModels.Stats;
using TeltaVia.ViewModels.Tooltip;

namespace TeltaVia
{
    public partial class App : Application
    {
        /// <summary>
        /// Created in the constructor before anything is registered and then registered as the
        /// container's single ILog, so this field and every resolved ILog are the same object.
        /// </summary>
        public readonly ILog _log;
        public HomePage HomePage { get; private set; }
        public NavigationPage RootPage { get; private set; }
        /// <summary>
        /// Wraps Application.MainPage with a cast, so reading it throws InvalidCastException if the
        /// base page was set to anything other than a MainPage; DoRegisterNavigation assigns the
        /// MainPage instance.
        /// </summary>
        public MainPage MainPage { get { return (MainPage)base.MainPage; } set { base.MainPage = value; } }
        public MainMenu MainMenu { get; set; }
        /// <summary>
        /// Hides Application.Current and casts it, so the handlers below can compare the running
        /// application with this instance.
        /// </summary>
        public static new App Current { get { return (App)Application.Current; } }
        /// <summary>
        /// True from Start or OnResume until OnSleep. OnNotificationOpened acts only while it is
        /// false.
        /// </summary>
        public bool IsActive { get; private set; }
        public static bool IsProviderMagicSystems { get; set; }
        public static bool IsProviderStarline { get; set; }
        public static bool IsProviderPandora { get; set; }
        public static bool IsProviderAutofon { get; set; }
        /// <summary>
        /// Declared async void, so callers cannot await it and an exception from routing surfaces
        /// on the synchronization context. The push topic subscriptions and event handlers after
        /// the first await are attached only once the route to the home page has completed, and
        /// they are skipped if it throws.
        /// </summary>
        public async void Start()
        {
            IsActive = true;
            // Shortcut taps arrive through OnAppAction; that handler ignores the event unless this
            // object is still Application.Current.
            Xamarin.Essentials.AppActions.OnAppAction += OnAppAction;

            var router = IoC.Container.Resolve<IRouter>();

            await router.RouteAsync(Routes.Home(), CancellationToken.None);

            // Every device joins the shared topic. The next line adds exactly one platform topic:
            // "general.Android" when running on Android, and "general.iOS" on any other platform.
            CrossFirebasePushNotification.Current.Subscribe("general");
            CrossFirebasePushNotification.Current.Subscribe(Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android ? "general.Android" : "general.iOS");
            // When the push token changes it is posted again through the notification service. A
            // failure is written to the console and dropped, so a failed post does not end the
            // process, and nothing retries it until the next refresh.
            CrossFirebasePushNotification.Current.OnTokenRefresh += async (s, p) =>
            {
                var notificationService = IoC.Container.Resolve<INotificationService>();

                try
                {
                    await notificationService.PostNotificationToken(CancellationToken.None, null);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                }
            };
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
            };
            // Only opened notifications are acted on. The received handler above has an empty
            // body.
            CrossFirebasePushNotification.Current.OnNotificationOpened += OnNotificationOpened;

            // Listens for the completion message that AltAuthPageViewModel sends, and uses it to
            // clear IsAuthenticating after a delay.
            MessagingCenter.Instance.Subscribe<AltAuthPageViewModel, AltAuthCompletedMessage>(this, "AltAuthCompletedMessage", AltAuthCompletedCallback);
        }

        /// <summary>
        /// The order of calls matters. InitializeComponent must load the XAML resources before
        /// DoRegisterViewModels reads the top bar colours. DoRegisterViewModels must create
        /// RootPage before DoRegisterNavigation reads RootPage.Navigation, or that read throws
        /// NullReferenceException.
        /// </summary>
        public App(ContainerBuilder containerBuilder)
        {
            BaseSizes.Init(typeof(BaseSizes));

            InitializeComponent();

            AppCenter.Start("android=APPCENTER_ANDROID_SECRET;" +
                    "ios=APPCENTER_IOS_SECRET",
                    typeof(Analytics), typeof(Crashes));

            // Exposes a keyboard with no flags as the "DefaultKeyboard" resource, so XAML can
            // refer to it by that key.
            Resources.Add("DefaultKeyboard", Keyboard.Create(KeyboardFlags.None));

            Keyboard.Create(KeyboardFlags.None);

            _log = new Services.Logging.Log();
            containerBuilder.RegisterInstance(_log).As<ILog>().SingleInstance();
            containerBuilder.RegisterType<NoOpCloseApp>().As<ICloseApp>().SingleInstance();

            // DoRegisterCache sets Barrel.ApplicationId. MonkeyCache needs that set before
            // Barrel.Current is first used, which is why this call comes before the EmptyAll
            // below.
            DoRegisterCache(containerBuilder);
            // VersionTracking reports this as true for the first launch after an install or an
            // update. EmptyAll then removes every cached entry, so data written by an earlier
            // build is not read back.
            if (VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                // always clear cache for new version
                Barrel.Current.EmptyAll();
            }

            DoRegisterApiClient(containerBuilder);
            DoRegisterMethods(containerBuilder);
            DoRegisterServices(containerBuilder);
            // Registered without SingleInstance, so Autofac creates a new command object on each
            // resolve.
            containerBuilder.RegisterType<ShowUserAggrementCommand>();
            DoRegisterViewModels(containerBuilder);
            DoRegisterNavigation(containerBuilder);
        }

        /// <summary>
        /// Set outside this class. While it is true, OnResume does not route to the PIN page.
        /// AltAuthCompletedCallback is the place in this class that sets it back to false.
        /// </summary>
        public static bool IsAuthenticating { get; set; }

        /// <summary>
        /// Keeps IsAuthenticating true for five seconds after the completion message arrives, so an
        /// OnResume that runs in that window still returns early and does not show the PIN page
        /// again. ConfigureAwait(false) means the flag may be reset on a thread-pool thread. That
        /// is acceptable because the method only writes a static bool after the delay.
        /// </summary>
        private async void AltAuthCompletedCallback(AltAuthPageViewModel sender, AltAuthCompletedMessage m)
        {
            await Task.Delay(5000).ConfigureAwait(false);
            IsAuthenticating = false;
        }

        protected override void OnStart()
        {
            _log.Debug(this, "App started", nameof(OnStart));
        }

        protected override void OnSleep()
        {
            _log.Debug(this, "App backgrounded", nameof(OnSleep));
            // Clearing the flag here is what lets OnNotificationOpened act on a notification
            // tapped while the app is in the background.
            IsActive = false;
        }

        /// <summary>
        /// Re-authentication by PIN is forced on every resume for users who have it enabled, except
        /// when an authentication is already in progress or finished within the last five seconds.
        /// Resolving ICurrentUser here assumes the container already exists.
        /// </summary>
        protected override async void OnResume()
        {
            _log.Debug(this, "App resumed", nameof(OnResume));

            IsActive = true;

            var currentUser = IoC.Container.Resolve<ICurrentUser>();

            // The comparison with true also treats a null IsAltAuthByPin as false, if that
            // property is nullable.
            if (currentUser != null && currentUser.IsAltAuthByPin == true)
            {
                if (IsAuthenticating == true)
                {
                    return;
                }

                await AuthenticateUser();
            }
		}

        private async Task AuthenticateUser()
        {
            await IoC.Container.Resolve<IRouter>().RouteToAltAuthAsync("Authentication");
        }

        /// <summary>
        /// The handler returns unless the app is inactive, which is the state between OnSleep and
        /// the next OnResume or Start. It first makes the notification's device the active one,
        /// clearing data that depends on the previous device. Only for a notification whose type is
        /// "alert" does it also go back to the root and ask the home page to show the events tab.
        /// </summary>
        public async void OnNotificationOpened(object sender, FirebasePushNotificationResponseEventArgs e)
        {
            // An app whose activity was recreated stays subscribed; only the current one acts.
            if (IsActive == true || Current != this)
            {
                return;
            }

            // FirstOrDefault returns a default KeyValuePair when the key is missing, and its null
            // Value becomes a null string through ?.ToString(). A missing key, a null value and a
            // blank value therefore all end the handler here.
            var deviceId = e.Data.FirstOrDefault(pair => pair.Key == "deviceId").Value?.ToString();
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return;
            }

            var activeDevice = IoC.Container.Resolve<IActiveDevice>();
            // The device is switched even when the type is missing or is not "alert", so opening
            // any notification that carries a deviceId changes the active device.
            await activeDevice.SynchronizeActiveDeviceAsync(ActiveDeviceSynchronizeType.UpdateAndClearAllActiveDeviceDependentData, CancellationToken.None, deviceId);

            var type = e.Data.FirstOrDefault(pair => pair.Key == "type").Value?.ToString();
            if (string.IsNullOrWhiteSpace(type))
            {
                return;
            }

            // The comparison is exact and case-sensitive, so "Alert" is not handled.
            if (type == "alert")
            {
                var viewModelPresenter = IoC.Container.Resolve<IViewModelPresenter>();

                HomePageRouteMessage message = new HomePageRouteMessage { RoutePageType = typeof(EventsView) };
                // Navigating to the root first puts the home page on top of the stack before the
                // message asks it to switch tabs.
                await viewModelPresenter.NavigateToRootAsync();
                // The message is sent with the key "HomePageRouteMessage" and EventsView as the
                // page type. Only subscribers to that key with App as the sender type receive it.
                MessagingCenter.Instance.Send(this, "HomePageRouteMessage", message);
            }
        }

        /// <summary>
        /// A launcher shortcut (its id is the command's TemplateId) sends its command as a tap on it on the
        /// Control tab does; a shortcut whose command is gone does nothing.
        /// </summary>
        public async void OnAppAction(object sender, AppActionEventArgs e)
        {
            // An app whose activity was recreated stays subscribed; only the current one acts.
            if (Current != this)
            {
                return;
            }

            try
            {
                // Commands come from the caching provider. Only a visible command whose TemplateId
                // equals the shortcut's id is taken, and when several match, the first one wins.
                var command = (await IoC.Container.Resolve<ICachingCommandProvider>().GetCommandsAsync(CancellationToken.None))
                    .FirstOrDefault(c => c.Visible && c.TemplateId == e.AppAction.Id);
                if (command != null)
                {
                    // ControlPageViewModel is registered without SingleInstance, so each shortcut
                    // tap resolves a fresh view model and runs its ExecuteCommand with the command
                    // converted to a view model.
                    IoC.Container.Resolve<ControlPageViewModel>().ExecuteCommand.Execute(command.ToViewModel());
                }
            }
            catch (Exception ex)
            {
                // As the Control tab shows a failed load of the commands.
                IoC.Container.Resolve<IToastPresenter>().ShowToast(ex.Message);
            }
        }

        public static string StarlineBleSessionLog { get; set; }

        /// <summary>
        /// The client is built lazily, on the first resolve of IHttpClientBase, and then kept as a
        /// single instance. Its Token is copied from ICurrentUser at that moment. The User-Agent
        /// takes the form "TeltaVia v" + version + " " + platform, for example "TeltaVia v1.4.2
        /// Android".
        /// </summary>
        void DoRegisterApiClient(ContainerBuilder containerBuilder)
        {
            containerBuilder.Register(ctx =>
            {
                var policy = CreateRequestPolicy();
                var currentUser = ctx.Resolve<ICurrentUser>();
                var router = ctx.Resolve<IRouter>();
                var viewModelPresenter = ctx.Resolve<IViewModelPresenter>();

                // Each request may take up to one minute before it times out. BaseUrl comes from
                // GetAggregatorUri, so the environment variable or the app version decides which
                // server is used.
                var client = new ApiClient(policy, currentUser, router, viewModelPresenter)
                {
                    BaseUrl = GetAggregatorUri(),
                    UserAgent = "TeltaVia v" + VersionTracking.CurrentVersion + " " + Xamarin.Forms.Device.RuntimePlatform,
                    Timeout = TimeSpan.FromMinutes(1),
                    Token = currentUser.Token
                };

                return client;
            }).As<IHttpClientBase>().SingleInstance();
        }

        /// <summary>
        /// Only an ApiException whose status code is 500 or higher is retried. A 503 leads to up to
        /// three more immediate attempts, four in total. A 404 or 401 is rethrown at once. Any
        /// other exception type is not handled by this policy.
        /// </summary>
        IAsyncPolicy CreateRequestPolicy()
        {
            var policy = Policy.Handle<ApiException>(e => (int)e.StatusCode >= 500)
                                .RetryAsync(3);
            return policy;
        }

        /// <summary>
        /// The endpoint is chosen in a fixed order. The TELTAVIA_API_URI environment variable wins
        /// when it is non-empty. Otherwise the app version is split on dots: a four-part version
        /// whose last part is not "0" gets the first fixed address, and every other version gets
        /// the default address.
        /// </summary>
        string GetAggregatorUri()
        {
            var apiUri = Environment.GetEnvironmentVariable("TELTAVIA_API_URI");
            if (!string.IsNullOrEmpty(apiUri)) return apiUri;
            var versionParts = VersionTracking.CurrentVersion.Split('.');
            if (versionParts.Length == 4 && versionParts[3] != "0")
            {
                return "http://203.0.113.10:8080/session/";
            }

            return "https://api.tracker.example/";
        }

        /// <summary>
        /// The application id names MonkeyCache's storage and has to be set before Barrel.Current
        /// is first touched. The lambda returns that same shared Barrel, so IBarrel consumers and
        /// the EmptyAll call in the constructor use one cache.
        /// </summary>
        void DoRegisterCache(ContainerBuilder containerBuilder)
        {
            Barrel.ApplicationId = "TeltaVia";
            containerBuilder.Register(ctx =>
            {
                return Barrel.Current;
            }).As<IBarrel>().SingleInstance();
        }

        /// <summary>
        /// Each API method type is registered as its own concrete type with SingleInstance.
        /// Consumers therefore resolve them by class, and every consumer of a given method shares
        /// one object.
        /// </summary>
        void DoRegisterMethods(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterType<Api.Methods.RegisterUserMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.ConfirmRegistrationMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.SendConfirmationCodeMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetExtendedObjectsMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.CreateObjectMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.UpdateObjectMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.CreateDeviceMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.ChangeDevicePasswordMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.DeleteDeviceMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.DeleteObjectMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetEventsMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetEventMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetCommandStatusMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetCommandsListMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetGroupsCommandListMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.SendCommandMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetSettingsTemplateMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetSettingsMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.PutSettingsMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetSettingsTimerMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.SendSettingsTimerMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetDeviceStateMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetUserDevicePositionMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetTracksMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.PutUserMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetGeozonesMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.CreateGeozoneMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.UpdateGeozoneMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.DeleteGeozoneMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.SimCard.GetSimCardDataMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.SimCard.GetSimCardOrderMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.SimCard.UpdateSimCardOrderMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.RestoreUserPasswordMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.ConfirmRestoreUserPasswordMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.PostNotificationTokenMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.RemoveNotificationTokenMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetStatsSummaryMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetStatsParameterMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetPushSettingsMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.PutPushSettingsMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.SimCard.GetSimCardServiceMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetDrivingScoreMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.GetDrivingScoreHistoryMethod>().SingleInstance();

            containerBuilder.RegisterType<Api.Methods.AuthenticateUserMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.CreateDevicePhoneNumberMethod>().SingleInstance();
            containerBuilder.RegisterType<Api.Methods.UpdateDevicePhoneNumberMethod>().SingleInstance();
        }

        /// <summary>
        /// Every service here is a container-wide singleton, so state a service keeps, such as the
        /// active device or cached commands, is shared by all view models that resolve it.
        /// </summary>
        void DoRegisterServices(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterType<PermanentLocalSettings>().As<IPermanentLocalSettings>().SingleInstance();
            containerBuilder.RegisterType<CurrentUser>().As<ICurrentUser>().SingleInstance();
            containerBuilder.RegisterType<UserService>().As<IUserService>().SingleInstance();
            containerBuilder.RegisterType<UserInteraction>().As<IUserInteraction>().SingleInstance();
            containerBuilder.RegisterType<ActiveDevice>().As<IActiveDevice>().SingleInstance();
            containerBuilder.RegisterType<CcodeService>().As<ICcodeService>().SingleInstance();
            containerBuilder.RegisterType<ShouldRefreshStateTimer>().SingleInstance();
            containerBuilder.RegisterType<Services.ContactPicker.Contact>().As<IContact>().SingleInstance();
            containerBuilder.RegisterType<ObservableObjectProvider>().As<IObservableObjectProvider>().SingleInstance();
            containerBuilder.RegisterType<ApiEventProvider>().As<IEventProvider>().SingleInstance();
            containerBuilder.RegisterType<CachingEventProvider>().As<ICachingEventProvider>().SingleInstance();
            containerBuilder.RegisterType<ApiDeviceStateProvider>().As<IDeviceStateProvider>().SingleInstance();
            containerBuilder.RegisterType<ApiCommandProvider>().As<ICommandProvider>().SingleInstance();
            containerBuilder.RegisterType<CachingCommandProvider>().As<ICachingCommandProvider>().SingleInstance();
            containerBuilder.RegisterType<AppActionsService>().As<IAppActionsService>().SingleInstance();
            // Xamarin.Forms' own platform services object is registered as an existing instance,
            // so the container hands out that object and never creates one.
            containerBuilder.RegisterInstance(Xamarin.Forms.Device.PlatformServices).As<IPlatformServices>().SingleInstance();
            containerBuilder.RegisterType<CommandTransportSelector>().As<ICommandTransportSelector>().SingleInstance();
            containerBuilder.RegisterType<CommandExecutor>().As<ICommandExecutor>().SingleInstance();
            containerBuilder.RegisterType<SettingsService>().As<ISettingsService>().SingleInstance();
            containerBuilder.RegisterType<CachingGeoProvider>().As<ICachingGeoProvider>().SingleInstance();
            containerBuilder.RegisterType<SimCardProvider>().As<ISimCardProvider>().SingleInstance();
            containerBuilder.RegisterType<TooltipControlService>().As<ITooltipControlService>().SingleInstance();
            containerBuilder.RegisterType<NotificationService>().As<INotificationService>().SingleInstance();
            containerBuilder.RegisterType<StatsService>().As<IStatsService>().SingleInstance();
            containerBuilder.RegisterType<CachingPushSettingsProvider>().As<ICachingPushSettingsProvider>().SingleInstance();
            containerBuilder.RegisterType<DrivingScoreService>().As<IDrivingScoreService>().SingleInstance();
            containerBuilder.RegisterType<BleLogger>().As<IBleLogger>().SingleInstance();
            containerBuilder.RegisterType<StarlineBleProvider>().As<IStarlineBleProvider>().SingleInstance();
            containerBuilder.RegisterType<StarlineBleCommandExecutor>().As<IStarlineBleCommandExecutor>().SingleInstance();
        }

        /// <summary>
        /// Each page is registered as an Element keyed by its view model's type, so a page can be
        /// resolved from a view model type. Pages registered with RegisterType get a new object on
        /// each resolve. The tab and map views registered with RegisterInstance are created here
        /// once and reused. When a page is added, it needs a pair here, an entry in the presenter
        /// map and, if it is reachable by route, a pattern in the router.
        /// </summary>
        void DoRegisterViewModels(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterType<LoginPage>().Keyed<Element>(typeof(LoginPageViewModel));
            containerBuilder.RegisterType<LoginPageViewModel>().AsSelf();
            containerBuilder.RegisterType<AltAuthPage>().Keyed<Element>(typeof(AltAuthPageViewModel));
            containerBuilder.RegisterType<AltAuthPageViewModel>().AsSelf();
            containerBuilder.RegisterType<RegistrationPage>().Keyed<Element>(typeof(RegistrationPageViewModel));
            containerBuilder.RegisterType<RegistrationPageViewModel>().AsSelf();
            containerBuilder.RegisterType<ObservableObjectsPage>().Keyed<Element>(typeof(ObservableObjectsPageViewModel));
            containerBuilder.RegisterType<ObservableObjectsPageViewModel>().AsSelf();
            containerBuilder.RegisterType<SettingPage>().Keyed<Element>(typeof(SettingPageViewModel));
            containerBuilder.RegisterType<SettingPageViewModel>().AsSelf();
            containerBuilder.RegisterType<SettingsTimerPage>().Keyed<Element>(typeof(SettingsTimerViewModel));
            containerBuilder.RegisterType<SettingsTimerViewModel>().AsSelf();
            containerBuilder.RegisterType<AuthSettingsGroupPage>().Keyed<Element>(typeof(AuthSettingsGroupPageViewModel));
            containerBuilder.RegisterType<AuthSettingsGroupPageViewModel>().AsSelf();
            containerBuilder.RegisterType<AccountSettingsGroupPage>().Keyed<Element>(typeof(AccountSettingsGroupPageViewModel));
            containerBuilder.RegisterType<AccountSettingsGroupPageViewModel>().AsSelf();
            containerBuilder.RegisterType<ChangeObjectNamePage>().Keyed<Element>(typeof(ChangeObjectNamePageViewModel));
            containerBuilder.RegisterType<ChangeObjectNamePageViewModel>().AsSelf();
            containerBuilder.RegisterType<ChangeDeviceLoginAndPassPage>().Keyed<Element>(typeof(ChangeDeviceLoginAndPassPageViewModel));
            containerBuilder.RegisterType<ChangeDeviceLoginAndPassPageViewModel>().AsSelf();
            containerBuilder.RegisterType<ChangeDevicePhoneNumberPage>().Keyed<Element>(typeof(ChangeDevicePhoneNumberPageViewModel));
            containerBuilder.RegisterType<ChangeDevicePhoneNumberPageViewModel>().AsSelf();
            containerBuilder.RegisterType<AddControlPhonePage>().Keyed<Element>(typeof(AddControlPhonePageViewModel));
            containerBuilder.RegisterType<AddControlPhonePageViewModel>().AsSelf();
            containerBuilder.RegisterType<ControlCommandSettingsPage>().Keyed<Element>(typeof(ControlCommandSettingsPageViewModel));
            containerBuilder.RegisterType<ControlCommandSettingsPageViewModel>().AsSelf();
            containerBuilder.RegisterType<WidgetSettingsPage>().Keyed<Element>(typeof(WidgetSettingsGroupPageViewModel));
            containerBuilder.RegisterType<WidgetSettingsGroupPageViewModel>().AsSelf();
            containerBuilder.RegisterType<PushSettingsPage>().Keyed<Element>(typeof(PushSettingsGroupPageViewModel));
            containerBuilder.RegisterType<PushSettingsGroupPageViewModel>().AsSelf();
            containerBuilder.RegisterType<BluetoothSettingsGroupPage>().Keyed<Element>(typeof(BluetoothSettingsGroupPageViewModel));
            containerBuilder.RegisterType<BluetoothSettingsGroupPageViewModel>().AsSelf();
            containerBuilder.RegisterType<AppActionsSettingsPage>().Keyed<Element>(typeof(AppActionsSettingsPageViewModel));
            containerBuilder.RegisterType<AppActionsSettingsPageViewModel>().AsSelf();
            containerBuilder.RegisterType<SimCardServicesPage>().Keyed<Element>(typeof(SimCardServicesPageViewModel));
            containerBuilder.RegisterType<SimCardServicesPageViewModel>().AsSelf();
            containerBuilder.RegisterType<SimCardOrdersPage>().Keyed<Element>(typeof(SimCardOrdersPageViewModel));
            containerBuilder.RegisterType<SimCardOrdersPageViewModel>().AsSelf();
            containerBuilder.RegisterType<SimCardNewOrderPage>().Keyed<Element>(typeof(SimCardNewOrderPageViewModel));
            containerBuilder.RegisterType<SimCardNewOrderPageViewModel>().AsSelf();
            containerBuilder.RegisterType<SimCardSelectionPage>().Keyed<Element>(typeof(SimCardSelectionPageViewModel));
            containerBuilder.RegisterType<SimCardSelectionPageViewModel>().AsSelf();
            containerBuilder.RegisterType<OsagoPage>().Keyed<Element>(typeof(OsagoPageViewModel));
            containerBuilder.RegisterType<OsagoPageViewModel>().AsSelf();
            containerBuilder.RegisterType<ProlongationPage>().Keyed<Element>(typeof(ProlongationPageViewModel));
            containerBuilder.RegisterType<ProlongationPageViewModel>().AsSelf();
            containerBuilder.RegisterType<ObservableObjectNewPage>().Keyed<Element>(typeof(ObservableObjectNewPageViewModel));
            containerBuilder.RegisterType<ObservableObjectNewPageViewModel>().AsSelf();
            containerBuilder.RegisterType<CCodePage>().Keyed<Element>(typeof(CCodePageViewModel));
            containerBuilder.RegisterType<CCodePageViewModel>().AsSelf();
            containerBuilder.RegisterType<GeozoneSetupPage>().Keyed<Element>(typeof(GeozoneSetupPageViewModel));
            containerBuilder.RegisterType<GeozoneSetupPageViewModel>().AsSelf();
            containerBuilder.RegisterType<QuickAccessControlPage>().Keyed<Element>(typeof(QuickAccessControlPageViewModel));
            containerBuilder.RegisterType<QuickAccessControlPageViewModel>().AsSelf();
            containerBuilder.RegisterType<ObservableObjectTypeSelectPage>().Keyed<Element>(typeof(ObservableObjectTypeSelectPageViewModel));
            containerBuilder.RegisterType<ObservableObjectTypeSelectPageViewModel>().AsSelf();
            containerBuilder.RegisterType<TrackPage>().Keyed<Element>(typeof(TrackPageViewModel));
            containerBuilder.RegisterType<TrackPageViewModel>().AsSelf();
            containerBuilder.RegisterType<GeozoneListPage>().Keyed<Element>(typeof(GeozoneListPageViewModel));
            containerBuilder.RegisterType<GeozoneListPageViewModel>().AsSelf();
            containerBuilder.RegisterType<GeozonePage>().Keyed<Element>(typeof(GeozonePageViewModel));
            containerBuilder.RegisterType<GeozonePageViewModel>().AsSelf();
            containerBuilder.RegisterType<SelectionPage>().Keyed<Element>(typeof(SelectionPageViewModel));
            containerBuilder.RegisterType<SelectionPageViewModel>().AsSelf();
            containerBuilder.RegisterType<DateRangeSelectionPage>().Keyed<Element>(typeof(DateRangeSelectionViewModel));
            containerBuilder.RegisterType<DateRangeSelectionViewModel>().AsSelf();
            containerBuilder.RegisterType<EventMapPage>().Keyed<Element>(typeof(EventMapViewModel));
            containerBuilder.RegisterType<EventMapViewModel>().AsSelf();
            containerBuilder.RegisterType<AboutPage>().Keyed<Element>(typeof(AboutPageViewModel));
            containerBuilder.RegisterType<AboutPageViewModel>().AsSelf();
            containerBuilder.RegisterType<ConfirmRegistrationPage>().Keyed<Element>(typeof(ConfirmRegistrationPageViewModel));
            containerBuilder.RegisterType<ConfirmRegistrationPageViewModel>().AsSelf();
            containerBuilder.RegisterType<TooltipStatePage>().Keyed<Element>(typeof(TooltipStatePageViewModel));
            containerBuilder.RegisterType<TooltipStatePageViewModel>().AsSelf();
            containerBuilder.RegisterType<TooltipControlPage>().Keyed<Element>(typeof(TooltipControlPageViewModel));
            containerBuilder.RegisterType<TooltipControlPageViewModel>().AsSelf();
            containerBuilder.RegisterType<TooltipEventsPage>().Keyed<Element>(typeof(TooltipEventsPageViewModel));
            containerBuilder.RegisterType<TooltipEventsPageViewModel>().AsSelf();
            containerBuilder.RegisterType<TooltipTrackListPage>().Keyed<Element>(typeof(TooltipTrackListPageViewModel));
            containerBuilder.RegisterType<TooltipTrackListPageViewModel>().AsSelf();
            containerBuilder.RegisterType<RestorePasswordPage>().Keyed<Element>(typeof(RestorePasswordPageViewModel));
            containerBuilder.RegisterType<RestorePasswordPageViewModel>().AsSelf();
            containerBuilder.RegisterType<HandleUserActionPage>().Keyed<Element>(typeof(HandleUserActionPageViewModel));
            containerBuilder.RegisterType<HandleUserActionPageViewModel>().AsSelf();
            containerBuilder.RegisterType<UpdatePage>().Keyed<Element>(typeof(UpdatePageViewModel));
            containerBuilder.RegisterType<UpdatePageViewModel>().AsSelf();
            containerBuilder.RegisterType<DrivingScorePage>().Keyed<Element>(typeof(DrivingScorePageViewModel));
            containerBuilder.RegisterType<DrivingScorePageViewModel>().AsSelf();
            containerBuilder.RegisterType<DrivingScoreHistoryPage>().Keyed<Element>(typeof(DrivingScoreHistoryPageViewModel));
            containerBuilder.RegisterType<DrivingScoreHistoryPageViewModel>().AsSelf();
            containerBuilder.RegisterType<DrivingScoreReference>().Keyed<Element>(typeof(DrivingScoreReferenceViewModel));
            containerBuilder.RegisterType<DrivingScoreReferenceViewModel>().AsSelf();

            // These item view models are registered as themselves, without a page and without
            // SingleInstance, so each resolve creates a new one.
            containerBuilder.RegisterType<CommandViewModel>();
            containerBuilder.RegisterType<GroupCommandViewModel>();
            containerBuilder.RegisterType<ParameterStateViewModel>();

            // The tab views are built here rather than registered by type, because the same
            // objects must also be placed in HomePage's Children below. A per-resolve registration
            // would give the container a different page from the one shown in the tab.
            var controlView = new ControlView
            {
                Title = Resource.ControlTabTitle,
            };
            containerBuilder.RegisterInstance(controlView).Keyed<Element>(typeof(ControlPageViewModel));
            containerBuilder.RegisterType<ControlPageViewModel>().AsSelf();

            var eventsView = new EventsView
            {
                Title = Resource.EventsTabTitle,
            };
            containerBuilder.RegisterInstance(eventsView).Keyed<Element>(typeof(EventsPageViewModel));
            containerBuilder.RegisterType<EventsPageViewModel>().AsSelf();

            var stateView = new StateView
            {
                Title = Resource.StateTabTitle,
            };
            containerBuilder.RegisterInstance(stateView).Keyed<Element>(typeof(StatePageViewModel));
            containerBuilder.RegisterType<StatePageViewModel>().AsSelf();

            // Both map content views are created once and shared between their own keyed
            // registrations and the Views dictionary of MapView below.
            var editPositionView = new DevicePositionMapView();
            containerBuilder.RegisterInstance(editPositionView).Keyed<Element>(typeof(DevicePositionMapViewModel));
            containerBuilder.RegisterType<DevicePositionMapViewModel>().AsSelf();

            var trackListView = new TrackListMapView();
            containerBuilder.RegisterInstance(trackListView).Keyed<Element>(typeof(TrackListMapViewModel));
            containerBuilder.RegisterType<TrackListMapViewModel>().AsSelf();

            containerBuilder.RegisterType<StatsSummaryPage>().Keyed<Element>(typeof(StatsSummaryPageViewModel));
            containerBuilder.RegisterType<StatsSummaryPageViewModel>().AsSelf();
            containerBuilder.RegisterType<StatsMenuPage>().Keyed<Element>(typeof(StatsMenuPageViewModel));
            containerBuilder.RegisterType<StatsMenuPageViewModel>().AsSelf();
            containerBuilder.RegisterType<StatsChartsPage>().Keyed<Element>(typeof(StatsChartsPageViewModel));
            containerBuilder.RegisterType<StatsChartsPageViewModel>().AsSelf();
            containerBuilder.RegisterType<StatsParameterMenuPage>().Keyed<Element>(typeof(StatsParameterMenuPageViewModel));
            containerBuilder.RegisterType<StatsParameterMenuPageViewModel>().AsSelf();
            containerBuilder.RegisterType<StatsParameterPage>().Keyed<Element>(typeof(StatsParameterPageViewModel));
            containerBuilder.RegisterType<StatsParameterPageViewModel>().AsSelf();
            containerBuilder.RegisterType<ConnectBlePage>().Keyed<Element>(typeof(ConnectBlePageViewModel));
            containerBuilder.RegisterType<ConnectBlePageViewModel>().AsSelf();

            // MapView receives its content views in a dictionary keyed by each view's type,
            // holding the same instances registered above.
            var mapView = new MapView
            {
                Title = Resource.MapTabTitle,
                Views = new Dictionary<Type, MapContentView>
                {
                    { typeof(DevicePositionMapView), editPositionView },
                    { typeof(TrackListMapView), trackListView }
                }
            };
            containerBuilder.RegisterInstance(mapView).Keyed<Element>(typeof(MapPageViewModel));
            containerBuilder.RegisterType<MapPageViewModel>().AsSelf();

            // The tabs appear in the order control, events, state, map, and the state tab is
            // selected at start.
            HomePage = new HomePage
            {
                Children =
                {
                    controlView,
                    eventsView,
                    stateView,
                    mapView
                },
                CurrentPage = stateView
            };
            // HomePage and its view model are registered as single instances, so every resolve
            // returns the same tab page and the same HomePageViewModel.
            containerBuilder.RegisterInstance(HomePage)
                .Keyed<Element>(typeof(HomePageViewModel)).SingleInstance();
            containerBuilder.RegisterType<HomePageViewModel>().AsSelf().SingleInstance();

            // The navigation bar colours are read from the application resources, which is why
            // InitializeComponent must have run first. A missing key throws KeyNotFoundException,
            // and a value that is not a Color throws InvalidCastException.
            RootPage = new NavigationPage(HomePage)
            {
                BarBackgroundColor = (Color)Resources["TopBarBackgroundColor"],
                BarTextColor = (Color)Resources["TopBarTextColor"]
            };
        }

        void DoRegisterNavigation(ContainerBuilder containerBuilder)
        {
            // The INavigation of the NavigationPage wrapping HomePage is registered, so stack
            // navigation resolved from the container pushes onto that page.
            var navigation = RootPage.Navigation;
            containerBuilder.RegisterInstance(navigation).As<INavigation>().SingleInstance();

            // The popup navigation singleton of Rg.Plugins.Popup is registered as an existing
            // instance; the presenter below receives it directly for popup pages.
            var popupNavigation = Rg.Plugins.Popup.Services.PopupNavigation.Instance;
            containerBuilder.RegisterInstance(popupNavigation).As<Rg.Plugins.Popup.Contracts.IPopupNavigation>().SingleInstance();
            containerBuilder.RegisterInstance(MessagingCenter.Instance).As<IMessagingCenter>().SingleInstance();

            // The presenter decides how each page type is shown. Modal pages (login and the PIN
            // page) are pushed modally, Popup pages go through popup navigation, and Default pages
            // are pushed onto the navigation stack. HomePage is mapped to None.
            var presenter = new ViewModelPresenter(
                new ViewPresenter(navigation, popupNavigation, new Dictionary<Type, PresentationType>
                {
                     { typeof(LoginPage), PresentationType.Modal},
                     { typeof(AltAuthPage), PresentationType.Modal },
                    { typeof(ObservableObjectsPage), PresentationType.Default},
                    { typeof(SettingPage), PresentationType.Default},
                    { typeof(SettingsTimerPage), PresentationType.Default},
                    { typeof(TrackPage), PresentationType.Default},
                    { typeof(AuthSettingsGroupPage), PresentationType.Default},
                    { typeof(AccountSettingsGroupPage), PresentationType.Default},
                    { typeof(ChangeObjectNamePage), PresentationType.Popup},
                    { typeof(ChangeDeviceLoginAndPassPage), PresentationType.Popup},
                    { typeof(ChangeDevicePhoneNumberPage), PresentationType.Popup},
                    { typeof(ControlCommandSettingsPage), PresentationType.Default},
                    { typeof(WidgetSettingsPage), PresentationType.Default},
                    { typeof(PushSettingsPage), PresentationType.Default},
                    { typeof(BluetoothSettingsGroupPage), PresentationType.Default},
                    { typeof(AppActionsSettingsPage), PresentationType.Default},
                    { typeof(HomePage), PresentationType.None},
                    { typeof(RegistrationPage), PresentationType.Popup},
                    { typeof(ObservableObjectNewPage), PresentationType.Popup},
                    { typeof(CCodePage), PresentationType.Popup},
                    { typeof(AddControlPhonePage), PresentationType.Popup},
                    { typeof(QuickAccessControlPage), PresentationType.Popup},
                    { typeof(ObservableObjectTypeSelectPage), PresentationType.Popup},
                    { typeof(GeozoneListPage), PresentationType.Default},
                    { typeof(GeozonePage), PresentationType.Default},
                    { typeof(GeozoneSetupPage), PresentationType.Popup},
                    { typeof(SelectionPage), PresentationType.Popup},
                    { typeof(EventMapPage), PresentationType.Default},
                    { typeof(AboutPage), PresentationType.Default},
                    { typeof(ConfirmRegistrationPage), PresentationType.Popup},
                    { typeof(TooltipStatePage), PresentationType.Popup},
                    { typeof(TooltipControlPage), PresentationType.Popup},
                    { typeof(TooltipEventsPage), PresentationType.Popup},
                    { typeof(TooltipTrackListPage), PresentationType.Popup},
                    { typeof(RestorePasswordPage), PresentationType.Popup},
                    { typeof(StatsSummaryPage), PresentationType.Default},
                    { typeof(StatsMenuPage), PresentationType.Default},
                    { typeof(DateRangeSelectionPage), PresentationType.Popup},
                    { typeof(StatsChartsPage), PresentationType.Default},
                    { typeof(StatsParameterMenuPage), PresentationType.Default},
                    { typeof(StatsParameterPage), PresentationType.Default},
                    { typeof(ConnectBlePage), PresentationType.Popup},
                    { typeof(HandleUserActionPage), PresentationType.Default},
                    { typeof(UpdatePage), PresentationType.Popup},
                    { typeof(DrivingScorePage), PresentationType.Default},
                    { typeof(DrivingScoreHistoryPage), PresentationType.Default},
                    { typeof(DrivingScoreReference), PresentationType.Default},
                    { typeof(SimCardServicesPage), PresentationType.Default},
                    { typeof(SimCardOrdersPage), PresentationType.Default},
                    { typeof(SimCardNewOrderPage), PresentationType.Default},
                    { typeof(SimCardSelectionPage), PresentationType.Popup},
                    { typeof(OsagoPage), PresentationType.Default},
                    { typeof(ProlongationPage), PresentationType.Default}
                })
            );
            containerBuilder.RegisterInstance(presenter).As<IViewModelPresenter>().SingleInstance();

            var router = new Router(presenter, new Dictionary<string, Type>
            {
                { "^teltavia://home$", typeof(HomePageViewModel) },
                { "^teltavia://login$", typeof(LoginPageViewModel) },
                { "^teltavia://altauth/(?<type>\\w+)$", typeof(AltAuthPageViewModel) },
                { "^teltavia://registration$", typeof(RegistrationPageViewModel) },
                { "^teltavia://objects$", typeof(ObservableObjectsPageViewModel) },
                { "^teltavia://objects/selecttype$", typeof(ObservableObjectTypeSelectPageViewModel) },
                { "^teltavia://objects/new/(?<type>\\w+)$", typeof(ObservableObjectNewPageViewModel) },
                { "^teltavia://ccode/(?<isNeedSaveStorage>\\w+)/(?<isOld>\\w+)$", typeof(CCodePageViewModel) },
                { "^teltavia://control/quickaccess$", typeof(QuickAccessControlPageViewModel) },
                { "^teltavia://settings$", typeof(SettingPageViewModel) },
                { "^teltavia://settings/node/(?<nodeId>\\w+)$", typeof(SettingPageViewModel) },
                { "^teltavia://settings/account$", typeof(AccountSettingsGroupPageViewModel) },
                { "^teltavia://settings/changeobjectname/(?<objectName>.+)$", typeof(ChangeObjectNamePageViewModel) },
                { "^teltavia://settings/changedeviceloginandpass/(?<isLocalChange>\\w+)$", typeof(ChangeDeviceLoginAndPassPageViewModel) },
                { "^teltavia://settings/changedevicephonenumber", typeof(ChangeDevicePhoneNumberPageViewModel) },
                { "^teltavia://settings/addcontrolphone$", typeof(AddControlPhonePageViewModel) },
                { "^teltavia://settings/controlcommand$", typeof(ControlCommandSettingsPageViewModel) },
                { "^teltavia://settings/widget$", typeof(WidgetSettingsGroupPageViewModel) },
                { "^teltavia://settings/push$", typeof(PushSettingsGroupPageViewModel) },
                { "^teltavia://settings/bluetooth$", typeof(BluetoothSettingsGroupPageViewModel) },
                { "^teltavia://settings/appactions", typeof(AppActionsSettingsPageViewModel) },
                { "^teltavia://map/track$", typeof(TrackPageViewModel) },
                { "^teltavia://geozones$", typeof(GeozoneListPageViewModel) },
                { "^teltavia://about$", typeof(AboutPageViewModel) },
                { "^teltavia://registration/confirm/(?<password>.+)$", typeof(ConfirmRegistrationPageViewModel) },
                { "^teltavia://tooltip/state$", typeof(TooltipStatePageViewModel) },
                { "^teltavia://tooltip/control$", typeof(TooltipControlPageViewModel) },
                { "^teltavia://tooltip/events$", typeof(TooltipEventsPageViewModel) },
                { "^teltavia://tooltip/tracklist$", typeof(TooltipTrackListPageViewModel) },
                { "^teltavia://restorepassword$", typeof(RestorePasswordPageViewModel) },
                { "^teltavia://statsmenu$", typeof(StatsMenuPageViewModel) },
                { "^teltavia://stats$", typeof(StatsSummaryPageViewModel) },
                { "^teltavia://statscharts$", typeof(StatsChartsPageViewModel) },
                { "^teltavia://statsparametermenu$", typeof(StatsParameterMenuPageViewModel) },
                { "^teltavia://statsparameter$", typeof(StatsParameterPageViewModel) },
                { "^teltavia://connectble$", typeof(ConnectBlePageViewModel) },
                { "^teltavia://simcard/services", typeof(SimCardServicesPageViewModel) },
                { "^teltavia://useraction$", typeof(HandleUserActionPageViewModel) },
                { "^teltavia://update$", typeof(UpdatePageViewModel) },
                { "^teltavia://drivingscore", typeof(DrivingScorePageViewModel) },
                { "^teltavia://drivinghistory", typeof(DrivingScoreHistoryPageViewModel) },
                { "^teltavia://reference", typeof(DrivingScoreReferenceViewModel) }
            });
            // The router is registered as an existing instance, so Start, AuthenticateUser and the
            // API client all use this one router.
            containerBuilder.RegisterInstance(router).As<IRouter>().SingleInstance();

            // MainMenu is kept on the App and also registered as the single Element for
            // MainMenuViewModel, so the flyout shown and the one the container returns are the
            // same object.
            MainMenu = new MainMenu();
            containerBuilder.RegisterInstance(MainMenu)
                .Keyed<Element>(typeof(MainMenuViewModel)).SingleInstance();
            containerBuilder.RegisterType<MainMenuViewModel>().AsSelf().SingleInstance();

            // Assigning MainPage through the property above makes it the application's root. Its
            // flyout is the menu, and its detail is the NavigationPage that holds the home tabs.
            MainPage = new MainPage
            {
                Flyout = MainMenu,
                Detail = RootPage
            };
        }
    }
}
