// Stands in for Xamarin.Essentials.Connectivity (Android build): the network is StandIn.NetworkAccess (Internet
// unless a run changes it); a change is reported on the main thread.
using System;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess => StandIn.NetworkAccess;

        internal static void OnConnectivityChanged(ConnectivityChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() => ConnectivityChanged?.Invoke(null, e));
        }
    }
}
