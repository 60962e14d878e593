// Stands in for Xamarin.Essentials.ConnectivityChangedEventArgs.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Carries no ConnectionProfiles, unlike Xamarin.Essentials.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
        internal ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }
}
