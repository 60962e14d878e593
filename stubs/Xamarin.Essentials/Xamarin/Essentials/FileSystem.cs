// Stands in for Xamarin.Essentials.FileSystem (Android build): the cache folder inside the app's data folder.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(StandIn.DataDirectory, "cache")).FullName;
    }
}
