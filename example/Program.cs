using System.Threading;
using Android.App;
using TeltaVia.Droid;
using TeltaVia.Droid.Widget;

namespace TeltaVia.Example
{
    /// <summary>
    /// Does what the phone does for the app: the launcher icon starts MainActivity, the user places the home-screen
    /// widget, and the process keeps running. The stand-ins print each page, alert and toast as a line.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            ActivityLauncher.Start<MainActivity>();
            ActivityLauncher.AddWidget<Widget>();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
