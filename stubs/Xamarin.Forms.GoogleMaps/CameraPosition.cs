// Stand-in for the Xamarin.Forms.GoogleMaps package: where the camera looks from.
namespace Xamarin.Forms.GoogleMaps
{
    public class CameraPosition
    {
        public CameraPosition(Position target, double zoom, double bearing, double tilt)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }

        public Position Target { get; }

        public double Zoom { get; }

        public double Bearing { get; }

        public double Tilt { get; }
    }
}
