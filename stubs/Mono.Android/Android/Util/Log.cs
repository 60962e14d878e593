// Stands in for Android.Util.Log (Mono.Android): logcat lines go to the trace listeners, not to the screen.
using System.Diagnostics;

namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            Trace.WriteLine("I/" + tag + ": " + msg);
            return 0;
        }
    }
}
