// Stands in for Xamarin.Essentials.Launcher (Android build): no other app is installed unless a run queues
// StandIn.Answer("Launcher.CanOpenAsync", true); opening is recorded (StandIn.Requests).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri)
        {
            StandIn.Record("Launcher.CanOpenAsync", uri, false);
            return Task.FromResult(StandIn.NextAnswer("Launcher.CanOpenAsync", false));
        }

        public static Task OpenAsync(string uri)
        {
            StandIn.Record("Launcher.OpenAsync", uri);
            return Task.CompletedTask;
        }
    }
}
