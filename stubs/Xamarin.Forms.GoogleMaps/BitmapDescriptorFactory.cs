// Stand-in for the Xamarin.Forms.GoogleMaps package: builds marker images.
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromStream(Stream stream, string id = null)
        {
            return new BitmapDescriptor(stream, id);
        }
    }
}
