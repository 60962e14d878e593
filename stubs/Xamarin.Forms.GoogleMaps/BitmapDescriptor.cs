// Stand-in for the Xamarin.Forms.GoogleMaps package: a marker image, turned into a native one by the platform's factory.
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public class BitmapDescriptor
    {
        internal BitmapDescriptor(Stream stream, string id)
        {
            Stream = stream;
            Id = id;
        }

        /// <summary>
        /// The image data.
        /// </summary>
        public Stream Stream { get; }

        /// <summary>
        /// Names the image so the platform can reuse its native copy; may be null.
        /// </summary>
        public string Id { get; }
    }
}
