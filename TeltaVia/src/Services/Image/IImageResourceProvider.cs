/*
 * Returns a Stream for the image resource with the given name.
 */
using System.IO;

namespace TeltaVia.Services.Image
{
    public interface IImageResourceProvider
    {
        Stream GetStreamFromResourceImage(string resourceName);
    }
}
