/*
 * Extension methods on the geo provider turn a device position into a map Position and build
 * camera updates for one point, two points, given bounds or a fixed default view. A position
 * within the tolerance of 0,0 on both axes counts as empty, and the point-based helpers return
 * null for a null or empty position instead of producing a camera move.
 */
using System;
using Xamarin.Forms.GoogleMaps;
using TeltaVia.Models.Geo;

namespace TeltaVia.Services.Geo
{
    public static class GeoExtensions
    {
        /// <summary>
        /// Padding passed to NewBounds in the two-point and bounds camera updates.
        /// </summary>
        private const int DefaultBoundsPadding = 60;

        private const double DefaultZoom = 13;
        private const double DefaultBearing = 0;
        private const double DefaultTilt = 0;

        private const double DefaultPositionLatitude = 56.5;
        private const double DefaultPositionLongitude = 60.35;
        private const double DefaultPositionZoom = 0;

        /// <summary>
        /// A position is empty only when both coordinates are below this in absolute value, e.g.
        /// (0.00005, 0.00002) is empty but (0.00005, 10) is not.
        /// </summary>
        private const double Tolerance = 0.0001;

        public static Position? GetPosition(this ICachingGeoProvider geoProvider, DevicePosition devicePosition)
        {
            if (devicePosition == null) return null;

            return new Position(devicePosition.Latitude, devicePosition.Longitude);
        }

        public static CameraUpdate GetCameraUpdate(this ICachingGeoProvider geoProvider, Position? position)
        {
            if (position == null) return null;
            if (IsEmptyPosition(geoProvider, position)) return null;

            return CameraUpdateFactory.NewCameraPosition(GetCameraPosition(geoProvider, position));
        }

        public static CameraUpdate GetCameraUpdate(this ICachingGeoProvider geoProvider, Position? position1, Position? position2)
        {
            if (position1 == null || position2 == null) return null;
            if (IsEmptyPosition(geoProvider, position1) || IsEmptyPosition(geoProvider, position2)) return null;

            // Fits both points into view with the default padding, in whichever order they are
            // given.
            return CameraUpdateFactory.NewBounds(Bounds.FromPositions(new[] { position1.Value, position2.Value }), DefaultBoundsPadding);
        }

        public static CameraUpdate GetCameraUpdate(this ICachingGeoProvider geoProvider, Bounds bounds)
        {
            if (bounds == null) return null;

            return CameraUpdateFactory.NewBounds(bounds, DefaultBoundsPadding);
        }

        public static CameraPosition GetCameraPosition(this ICachingGeoProvider geoProvider, Position? position, double zoom = DefaultZoom, double bearing = DefaultBearing, double tilt = DefaultTilt)
        {
            if (position == null) return null;
            if (IsEmptyPosition(geoProvider, position)) return null;

            return new CameraPosition(position.Value, zoom, bearing, tilt);
        }

        public static CameraUpdate GetDefaultCameraUpdate(this ICachingGeoProvider geoProvider)
        {
            var position = new Position(DefaultPositionLatitude, DefaultPositionLongitude);

            // Zoom 0 with zero bearing and tilt gives the widest view around the fixed point; that
            // point is not near 0,0, so GetCameraPosition does not return null here.
            return CameraUpdateFactory.NewCameraPosition(GetCameraPosition(geoProvider, position, DefaultPositionZoom, 0, 0));
        }

        public static bool IsEmptyPosition(this ICachingGeoProvider geoProvider, Position? position)
        {
            if (position == null) return true;

            return IsEmptyPosition(geoProvider, position.Value.Latitude, position.Value.Longitude);
        }

        public static bool IsEmptyPosition(this ICachingGeoProvider geoProvider, double latitude, double longitude)
        {
            return Math.Abs(latitude) < Tolerance && Math.Abs(longitude) < Tolerance;
        }
    }
}
