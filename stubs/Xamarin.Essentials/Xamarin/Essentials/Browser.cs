// Stands in for Xamarin.Essentials.Browser (Android build): the page to open is recorded (StandIn.Requests).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            return OpenAsync(new Uri(uri), launchMode);
        }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            StandIn.Record("Browser.OpenAsync", uri);
            return Task.CompletedTask;
        }
    }
}
