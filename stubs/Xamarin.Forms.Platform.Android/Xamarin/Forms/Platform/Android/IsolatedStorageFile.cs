// Stands in for the application store of Xamarin.Forms.Platform.Android: a folder "isolated" under the process's
// local application data (through .NET's isolated storage).
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Store = System.IO.IsolatedStorage.IsolatedStorageFile;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class IsolatedStorageFile : IIsolatedStorageFile
    {
        private readonly Store _store = Store.GetUserStoreForApplication();

        public Task CreateDirectoryAsync(string path)
        {
            _store.CreateDirectory(path);
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(_store.DirectoryExists(path));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(_store.FileExists(path));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(_store.GetLastWriteTime(path));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(_store.OpenFile(path, mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(_store.OpenFile(path, mode, access, share));
        }
    }
}
