// Stands in for Xamarin.Forms.GoogleMaps.Android.PlatformConfig: the map's settings given at initialisation.
using Xamarin.Forms.GoogleMaps.Android.Factories;

namespace Xamarin.Forms.GoogleMaps.Android
{
    public sealed class PlatformConfig
    {
        public IBitmapDescriptorFactory BitmapDescriptorFactory { get; set; }
    }
}
