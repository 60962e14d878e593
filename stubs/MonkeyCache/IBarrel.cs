// Stand-in for the MonkeyCache package: the barrel contract the app's caching services take.
using System;

namespace MonkeyCache
{
    /// <summary>
    /// A keyed store whose entries carry an expiration time (UTC).
    /// </summary>
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn);

        T Get<T>(string key);

        bool Exists(string key);

        bool IsExpired(string key);

        DateTime? GetExpiration(string key);

        void Empty(params string[] key);

        void EmptyAll();
    }
}
