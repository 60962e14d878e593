// Stand-in for the Xamarin.Forms.GoogleMaps package: builds camera moves.
namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// Has no NewPosition or NewPositionZoom, unlike the package's factory.
    /// </summary>
    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(cameraPosition);
        }

        public static CameraUpdate NewBounds(Bounds bounds, int padding)
        {
            return new CameraUpdate(bounds, padding);
        }
    }
}
