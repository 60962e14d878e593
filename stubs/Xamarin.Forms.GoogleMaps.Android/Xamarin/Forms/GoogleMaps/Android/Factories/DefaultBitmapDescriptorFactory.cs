// Stands in for Xamarin.Forms.GoogleMaps.Android.Factories.DefaultBitmapDescriptorFactory: decodes the marker image
// from its stream (read from where the stream stands, as the native decoder does).
using System.IO;
using NativeBitmapDescriptor = Android.Gms.Maps.Model.BitmapDescriptor;

namespace Xamarin.Forms.GoogleMaps.Android.Factories
{
    public sealed class DefaultBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        public static DefaultBitmapDescriptorFactory Instance { get; } = new DefaultBitmapDescriptorFactory();

        private DefaultBitmapDescriptorFactory()
        {
        }

        public NativeBitmapDescriptor ToNative(BitmapDescriptor descriptor)
        {
            using (var image = new MemoryStream())
            {
                descriptor.Stream.CopyTo(image);
                return new NativeBitmapDescriptor(image.ToArray());
            }
        }
    }
}
