using System;
using MonkeyCache;

namespace TeltaVia.Extensions
{
    public static class BarrelExtensions
    {
        /// <summary>
        /// Stores the data with the app's default expiry, AppSettings.CacheExpireDays.
        /// </summary>
        public static void Add<T>(this IBarrel barrel, string key, T data)
        {
            barrel.Add(key, data, TimeSpan.FromDays(AppSettings.CacheExpireDays));
        }
    }
}
