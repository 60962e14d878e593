/*
 * Draws a track on a Google map. InitializeAsync takes a Track as the first parameter and titles
 * the page with its start and finish times. PrepareTrack then creates the map inside MapContainer
 * on first use and fits the camera to the start, finish and every track point. It places start and
 * finish pins labelled with looked-up addresses and splits the route into polylines coloured by
 * speed. Errors in PrepareTrack are logged and shown as a toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.Geo;
using TeltaVia.Services.Geo;
using TeltaVia.Services.Image;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace TeltaVia.ViewModels.Maps
{
    public class TrackPageViewModel : BasePageViewModel
    {
        private readonly IToastPresenter _toastPresenter;
        private readonly ICachingGeoProvider _geoProvider;
        private readonly IImageResourceProvider _imageResourceProvider;
        private Track _track;

        private const string LocationStartPinImage = "location_start";
        private const string LocationFinishPinImage = "location_finish";
        /// <summary>
        /// Pin label used when the address lookup returns null.
        /// </summary>
        private const string NullPositionAddress = "null address";
        private readonly Point _locationPinAnchor = new Point(0.5, 0.768786);

        public TrackPageViewModel(IToastPresenter toastPresenter, ICachingGeoProvider geoProvider,
            IImageResourceProvider imageResourceProvider)
        {
            _toastPresenter = toastPresenter;
            _geoProvider = geoProvider;
            _imageResourceProvider = imageResourceProvider;
        }
        
        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            await base.InitializeAsync(ct, parameters);

            // A missing or non-Track parameter leaves _track null and the title unchanged;
            // PrepareTrack reads _track.
            _track = parameters.Any() ? parameters.GetValue(0) as Track : null;

            if (_track == null)
            {
                return;
            }

            InternalTitle = _track.StartTime + " - " + _track.FinishTime;

        }

        /// <summary>
        /// Must be set before PrepareTrack first runs, since CreateMap adds the new map to its
        /// children.
        /// </summary>
        public Grid MapContainer { get; set; }

        public Map Map { get; set; }

        /// <summary>
        /// The label comes from the geo provider's cached address lookup for the position, with
        /// NullPositionAddress as fallback.
        /// </summary>
        private async Task<Pin> GetPin(Position position, string pinImage)
        {
            var pin = new Pin
            {
                Type = PinType.Place,
                Label = await _geoProvider.GetPositionAddressCached(position.Latitude, position.Longitude, true) ?? NullPositionAddress,
                Position = position,
                Icon = GetFileBitmapDescriptor(pinImage),
                Anchor = _locationPinAnchor
            };

            return pin;
        }

        /// <summary>
        /// Can run again on the same page: the map is reused, and its pins and polylines are
        /// cleared and rebuilt.
        /// </summary>
        public async void PrepareTrack()
        {
            try
            {
                // Start and finish positions
                var startPosition = new Position(_track.StartLatitude, _track.StartLongitude);
                var finishPosition = new Position(_track.FinishLatitude, _track.FinishLongitude);

                // All track positions
                var bounds = new List<Position> { startPosition, finishPosition };
                bounds.AddRange(_track.Items.Select(trackItem => new Position(trackItem.Latitude, trackItem.Longitude)));

                // Bounds for all track positions
                var boundsAll = Bounds.FromPositions(bounds);
                // This one update becomes the initial camera of a new map or is animated on a
                // reused one.
                var cameraUpdate = _geoProvider.GetCameraUpdate(boundsAll);

                // Create map, animate camera if it already exists
                bool isCreated = Map != null;
                // isCreated is read before CreateMap, which sets Map; a new map starts at
                // InitialCameraUpdate, and only a reused one is animated.
                CreateMap(cameraUpdate);
                if (isCreated)
                {
                    await Map.AnimateCamera(cameraUpdate);
                }

                // Add start and finish pins
                Map.Pins.Clear();
                Map.Pins.Add(await GetPin(startPosition, LocationStartPinImage));
                Map.Pins.Add(await GetPin(finishPosition, LocationFinishPinImage));

                // Start creating polylines for speed gradient
                Map.Polylines.Clear();
                // Segments start green, and only track items feed them, not the start and finish
                // positions.
                Color prevColor = Color.Green;
                var polyline = new Polyline
                {
                    StrokeWidth = 8,
                    StrokeColor = prevColor
                };

                // On a colour change the point closes the old segment and also opens the new one,
                // so segments join; speeds 50, 70, 70 give green with points 1 and 2, then orange
                // with points 2 and 3.
                foreach (var trackItem in _track.Items)
                {
                    // Choose color for current track position
                    var currColor = GetColorOfSpeed(trackItem.Speed);

                    // Add new polyline and remember colors
                    if (prevColor != currColor)
                    {
                        // Close current polyline
                        polyline.Positions.Add(new Position(trackItem.Latitude, trackItem.Longitude));
                        // A one-point segment is dropped, such as the initial green one when the
                        // first item is already above 60.
                        if (polyline.Positions.Count > 1)
                            Map.Polylines.Add(polyline);
                        
                        // Start the next polyline
                        polyline = new Polyline
                        {
                            StrokeWidth = 8,
                            StrokeColor = currColor
                        };
                        prevColor = currColor;
                    }

                    // Add position to polyline
                    polyline.Positions.Add(new Position(trackItem.Latitude, trackItem.Longitude));
                }

                // Add last polyline
                if (polyline.Positions.Count > 1)
                    Map.Polylines.Add(polyline);
            }
            catch (Exception exception)
            {
                _log.Error(exception.Message);
                _toastPresenter.ShowToast(exception.Message);
            }

        }

        private BitmapDescriptor GetFileBitmapDescriptor(string file)
        {
            return BitmapDescriptorFactory.FromStream(_imageResourceProvider.GetStreamFromResourceImage(file));
        }


        private void CreateMap(CameraUpdate cameraUpdate)
        {
            if (Map != null)
            {
                return;
            }

            Map = new Map { InitialCameraUpdate = cameraUpdate };
            MapContainer.Children.Add(Map);
            MapContainer.ForceLayout();
        }

        /// <summary>
        /// Up to 60 is green, above 60 up to 90 is orange, above 90 is red; e.g. 60 gives green, 75
        /// orange and 90.5 red.
        /// </summary>
        private Color GetColorOfSpeed(double speed)
        {
            if (speed <= 60)
            {
                return Color.Green;
            }

            if (speed > 60 && speed <= 90)
            {
                return Color.Orange;
            }

            return Color.Red;
        }
    }
}
