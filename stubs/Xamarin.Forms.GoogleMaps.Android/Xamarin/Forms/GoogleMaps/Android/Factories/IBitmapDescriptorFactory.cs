// Stands in for Xamarin.Forms.GoogleMaps.Android.Factories.IBitmapDescriptorFactory (Xamarin.Forms.GoogleMaps.Android):
// turns a marker image into the native one the map draws.
using NativeBitmapDescriptor = Android.Gms.Maps.Model.BitmapDescriptor;

namespace Xamarin.Forms.GoogleMaps.Android.Factories
{
    public interface IBitmapDescriptorFactory
    {
        NativeBitmapDescriptor ToNative(BitmapDescriptor descriptor);
    }
}
