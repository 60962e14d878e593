// Stands in for Xamarin.Essentials.FileBase: a file by its full path.
namespace Xamarin.Essentials
{
    public abstract class FileBase
    {
        internal FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
