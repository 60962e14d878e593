using System;

namespace TeltaVia.Api.Extensions
{
    /// <summary>
    /// The API counts time in Unix seconds (UTC).
    /// </summary>
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime FromUnixTimestamp(this long seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }

        /// <summary>
        /// A local time is converted to UTC first; a UTC or unspecified time is taken as it is.
        /// </summary>
        public static long ToUnixTimestamp(this DateTime value)
        {
            if (value.Kind == DateTimeKind.Local)
            {
                value = value.ToUniversalTime();
            }

            return (long)(value - UnixEpoch).TotalSeconds;
        }
    }
}
