// Stands in for Xamarin.Forms.Forms (Xamarin.Forms.Platform.Android): sets up Xamarin.Forms for the phone.
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;

            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            // Registers the renderers and effects the app's assemblies export.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }
}
