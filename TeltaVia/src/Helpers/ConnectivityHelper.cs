/*
 * Reports internet access, counting constrained access as connected too.
 */
using Xamarin.Essentials;

namespace TeltaVia.Helpers
{
    public static class ConnectivityHelper
    {
        public static bool HasInternetConnection()
        {
            return Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet
                   || Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
