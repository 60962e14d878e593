/*
 * Loads a drawable by resource name and returns it as a PNG in a fresh MemoryStream that the
 * caller owns and disposes.
 */
using Android.Content.Res;
using Android.Graphics;
using System.IO;
using TeltaVia.Services.Image;

namespace TeltaVia.Droid.Services
{
    public class AndroidImageResourceProvider : IImageResourceProvider
    {
        private const string RESOURCES_DRAWABLE_TYPE = "drawable";

        private readonly Android.Content.Res.Resources _resources;
        private readonly string _packageName;

        public AndroidImageResourceProvider(Android.Content.Res.Resources resources, string packageName)
        {
            _resources = resources;
            _packageName = packageName;
        }

        public Stream GetStreamFromResourceImage(string resourceName)
        {
            // GetIdentifier looks the name up in the given package's drawable type and returns 0
            // when nothing matches.
            var resourceId =
                _resources.GetIdentifier(resourceName, RESOURCES_DRAWABLE_TYPE, _packageName);
            var bitmap = BitmapFactory.DecodeResource(_resources,resourceId);
            var stream = new MemoryStream();
            // PNG is lossless, so Android ignores the quality argument of 0.
            bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
            // Rewinds the stream so the caller reads the image from its first byte.
            stream.Position = 0;

            return stream;
        }
    }
}
