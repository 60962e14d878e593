// Stand-in for the MonkeyCache.FileStore package: a barrel that keeps one JSON file per key.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
    /// <summary>
    /// Each entry is a file in LocalApplicationData/{ApplicationId}/MonkeyCache holding the
    /// expiration (UTC) and the value as JSON, so every Get returns a fresh copy. Expired entries
    /// still exist and are still returned by Get; only IsExpired tells them apart.
    /// </summary>
    public class Barrel : IBarrel
    {
        private static readonly object InstanceLock = new object();
        private static Barrel _current;

        private readonly object _fileLock = new object();
        private readonly string _folder;

        private Barrel(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Names the folder of the shared barrel; it must be set before the first use of Current.
        /// </summary>
        public static string ApplicationId { get; set; }

        public static IBarrel Current
        {
            get
            {
                lock (InstanceLock)
                {
                    return _current ??= new Barrel(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                        ApplicationId,
                        "MonkeyCache"));
                }
            }
        }

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new Entry
            {
                Expiration = DateTime.UtcNow.Add(expireIn),
                Data = JsonConvert.SerializeObject(data)
            };

            lock (_fileLock)
            {
                Directory.CreateDirectory(_folder);
                File.WriteAllText(GetPath(key), JsonConvert.SerializeObject(entry));
            }
        }

        public T Get<T>(string key)
        {
            var entry = Read(key);

            return entry == null ? default : JsonConvert.DeserializeObject<T>(entry.Data);
        }

        public bool Exists(string key)
        {
            lock (_fileLock)
            {
                return File.Exists(GetPath(key));
            }
        }

        /// <summary>
        /// A missing key counts as expired, so callers fetch it anew.
        /// </summary>
        public bool IsExpired(string key)
        {
            var entry = Read(key);

            return entry == null || entry.Expiration < DateTime.UtcNow;
        }

        public DateTime? GetExpiration(string key)
        {
            return Read(key)?.Expiration;
        }

        public void Empty(params string[] key)
        {
            lock (_fileLock)
            {
                foreach (var k in key)
                {
                    File.Delete(GetPath(k));
                }
            }
        }

        public void EmptyAll()
        {
            lock (_fileLock)
            {
                if (!Directory.Exists(_folder))
                {
                    return;
                }

                foreach (var file in Directory.GetFiles(_folder))
                {
                    File.Delete(file);
                }
            }
        }

        private Entry Read(string key)
        {
            lock (_fileLock)
            {
                var path = GetPath(key);

                return File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
            }
        }

        /// <summary>
        /// Keys may hold any characters, so the file name is the key's SHA-256 in hex.
        /// </summary>
        private string GetPath(string key)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));

                return Path.Combine(_folder, BitConverter.ToString(hash).Replace("-", string.Empty));
            }
        }

        private class Entry
        {
            public DateTime Expiration { get; set; }

            public string Data { get; set; }
        }
    }
}
