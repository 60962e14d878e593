// Stands in for Android.OS.SystemClock (Mono.Android): milliseconds since the phone (this process) started.
using System.Diagnostics;

namespace Android.OS
{
    public static class SystemClock
    {
        private static readonly Stopwatch SinceBoot = Stopwatch.StartNew();

        public static long ElapsedRealtime()
        {
            return SinceBoot.ElapsedMilliseconds;
        }
    }
}
