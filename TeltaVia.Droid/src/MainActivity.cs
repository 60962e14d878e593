/*
 * Single launcher activity that starts the app. It initializes the Forms, Essentials,
 * current-activity, popup and map libraries, registers the platform services in an Autofac
 * builder, lets App add its own registrations, then builds the shared container and loads the app.
 * Launch intents and later intents go to Essentials and the push-notification manager. Back
 * presses reach open popups first.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Autofac;
using Plugin.CurrentActivity;
using Plugin.FirebasePushNotification;
using TeltaVia.Droid.Services;
using TeltaVia.Droid.Services.WebView;
using TeltaVia.Droid.Widget;
using TeltaVia.Services.Cryptography;
using TeltaVia.Services.DisplayInfo;
using TeltaVia.Services.Image;
using TeltaVia.Services.Lifecycle;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Services.WebView;
using TeltaVia.Services.Widget;
using TeltaVia.Views;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Forms.Platform.Android;

namespace TeltaVia.Droid
{
    [Activity(Label = "TeltaVia", Theme = "@style/MainTheme", MainLauncher = true)]
    [IntentFilter(new[] { Xamarin.Essentials.Platform.Intent.ActionAppAction }, Categories = new[] { Intent.CategoryDefault })]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Initialized before the builder registers CrossCurrentActivity.Current, so services
            // that take ICurrentActivity see this activity.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.FormsGoogleMaps.Init(this, savedInstanceState, new PlatformConfig
            {
                BitmapDescriptorFactory = new CachingNativeBitmapDescriptorFactory()
            });

            // App's constructor sizes the styles from the display before the container exists.
            DependencyService.Register<IDisplayInfo, Services.DisplayInfo.DisplayInfo>();

            var builder = new ContainerBuilder();
            builder.RegisterInstance(CrossCurrentActivity.Current).As<ICurrentActivity>();
            builder.RegisterType<AndroidToastPresenter>().As<IToastPresenter>().SingleInstance();
            builder.RegisterInstance(new ApplicationWidgetService(ApplicationContext)).As<IApplicationWidgetService>();
            builder.RegisterType<SimpleCryptor>().As<ISimpleCryptor>().SingleInstance();
            builder.RegisterInstance(new AndroidImageResourceProvider(Resources, PackageName)).As<IImageResourceProvider>();
            builder.RegisterType<AndroidDatePickerDialog>().As<IDatePickerDialog>().SingleInstance();
            builder.RegisterType<BaseUrl>().As<IBaseUrl>().SingleInstance();

            // App's constructor adds its registrations to this same builder, so it has to run
            // before Build.
            var app = new App(builder);
            // Registered after App's NoOpCloseApp, so this one wins.
            builder.RegisterType<CloseApp>().As<ICloseApp>().SingleInstance();
            // Build has to come after every registration, including App's; anything registered on
            // the builder after this is not in the container.
            IoC.Container = builder.Build();

            LoadApplication(app);
            // Start runs only once IoC.Container is assigned, so anything it resolves finds every
            // registration.
            app.Start();

            // Lets the push plugin act on the intent the activity was launched with, for example
            // one from a tapped notification.
            FirebasePushNotificationManager.ProcessIntent(this, Intent);
        }

        protected override void OnResume()
        {
            base.OnResume();

            Xamarin.Essentials.Platform.OnResume(this);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            Xamarin.Essentials.Platform.OnNewIntent(intent);
            // An intent delivered to the running activity gets the same handling as the launch
            // intent in OnCreate.
            FirebasePushNotificationManager.ProcessIntent(this, intent);
        }

        public override void OnBackPressed()
        {
            // An open popup takes the back press first; base.OnBackPressed is passed as the action
            // to run when no popup handles it.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
