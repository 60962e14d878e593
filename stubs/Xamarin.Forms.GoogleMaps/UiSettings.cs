// Stand-in for the Xamarin.Forms.GoogleMaps package: the map's control options.
namespace Xamarin.Forms.GoogleMaps
{
    public class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }
    }
}
