// Stand-in for the Xamarin.Forms.GoogleMaps package: a camera move, to a position or to fit bounds.
namespace Xamarin.Forms.GoogleMaps
{
    public class CameraUpdate
    {
        internal CameraUpdate(CameraPosition cameraPosition)
        {
            CameraPosition = cameraPosition;
        }

        internal CameraUpdate(Bounds bounds, int padding)
        {
            Bounds = bounds;
            Padding = padding;
        }

        public CameraPosition CameraPosition { get; }

        public Bounds Bounds { get; }

        /// <summary>
        /// Pixels kept free around Bounds.
        /// </summary>
        public int Padding { get; }
    }
}
