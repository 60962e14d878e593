// Stand-in for the Xamarin.Forms.GoogleMaps package: the kind of a marker.
namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Place
    }
}
