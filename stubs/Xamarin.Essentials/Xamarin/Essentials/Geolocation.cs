// Stands in for Xamarin.Essentials.Geolocation (Android build): the phone's position is what a run queued with
// StandIn.Answer("Geolocation.GetLastKnownLocationAsync" / "Geolocation.GetLocationAsync", location); none: no fix.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync()
        {
            StandIn.Record("Geolocation.GetLastKnownLocationAsync", null, false);
            return Task.FromResult(StandIn.NextAnswer<Location>("Geolocation.GetLastKnownLocationAsync", null));
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            StandIn.Record("Geolocation.GetLocationAsync", request, false);
            return Task.FromResult(StandIn.NextAnswer<Location>("Geolocation.GetLocationAsync", null));
        }
    }
}
