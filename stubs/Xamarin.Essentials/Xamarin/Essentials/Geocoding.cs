// Stands in for Xamarin.Essentials.Geocoding (Android build): the stand-in phone has no geocoder; a run may queue
// placemarks with StandIn.Answer("Geocoding.GetPlacemarksAsync", placemarks). None queued: no address found.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            StandIn.Record("Geocoding.GetPlacemarksAsync", new Location(latitude, longitude), false);
            return Task.FromResult(StandIn.NextAnswer("Geocoding.GetPlacemarksAsync", Enumerable.Empty<Placemark>()));
        }
    }
}
