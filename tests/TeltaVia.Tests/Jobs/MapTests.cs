/*
 * Drives the running app through its Map tab. Each test signs in and stores the toast count at
 * that moment. It then switches the home page to the MapView and waits for the car's position to
 * load. The pins, circles, trip lines and drawn trips are checked against the server seed.
 * OpenTrips needs OpenMap first, because it taps a toggle inside the MapView and dismisses the
 * tooltip that the trip list opens. Each test ends by asserting that no toast came after sign-in.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Server;
using TeltaVia.Resources;
using TeltaVia.ViewModels.Maps;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.Maps;
using TeltaVia.Views.Tooltip;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TeltaVia.Tests.Jobs.EventsTests;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// The Map tab: where the car is now, and the day's trips with one of them drawn on the map.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MapTests
    {
        /// <summary>
        /// xUnit passes the same collection fixture instance to every test class in AppCollection,
        /// so the app, its server state and its toast list are shared across those classes.
        /// </summary>
        private readonly AppFixture _app;
        /// <summary>
        /// Number of toasts right after sign-in. The final asserts skip that many, so only toasts
        /// raised by the map steps fail a test.
        /// </summary>
        private int _toastsAtHome;

        public MapTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void MapTabShowsTheCarWithItsAddressAndTheUsersPlaceOnDemand()
        {
            var home = SignIn();
            // Location is granted before the map opens. The test later expects the my-location
            // button to be enabled and the user's pin to appear.
            AllowLocation();
            // Reverse geocoding answers with one placemark. The pin label joins its thoroughfare
            // and sub-thoroughfare with ", ".
            StandIn.Answer("Geocoding.GetPlacemarksAsync", new[] { new Placemark { Thoroughfare = "Тверская улица", SubThoroughfare = "1" } });

            var position = OpenMap(home);
            var map = position.Map;
            // Assert.Single holds because only the car's pin exists before the my-location button
            // is pressed.
            var car = Assert.Single(map.Pins);
            Assert.Equal("Тверская улица, 1", car.Label);
            Assert.Equal((55.7558, 37.6173), (car.Position.Latitude, car.Position.Longitude));
            Assert.False(position.IsEmptyDevicePosition);
            // The seed's precision 15 of a MagicSystems device is 1.5 m.
            _app.WaitUntil(() => map.Circles.Count == 1, "the precision circle");
            Assert.Equal(1.5, map.Circles[0].Radius.Meters);
            Assert.True(map.UiSettings.MyLocationButtonEnabled);

            // The last known location is set before the click, so the button handler reads these
            // coordinates.
            StandIn.Answer("Geolocation.GetLastKnownLocationAsync", new Location(55.75, 37.6));
            // The first click adds the user's pin after the car's, so it is read as Pins[1].
            _app.Do(() => map.SendMyLocationButtonClicked());
            _app.WaitUntil(() => map.Pins.Count == 2, "the user's pin");
            Assert.Equal((55.75, 37.6), (map.Pins[1].Position.Latitude, map.Pins[1].Position.Longitude));
            // A second click toggles the user's pin off and leaves only the car.
            _app.Do(() => map.SendMyLocationButtonClicked());
            _app.WaitUntil(() => map.Pins.Count == 1, "the user's pin gone");
            // Skip(_toastsAtHome) leaves out toasts raised by signing in.
            Assert.Empty(_app.Toasts.Skip(_toastsAtHome));
        }

        [Fact]
        public void UnknownPositionShowsTheEmptyPanel()
        {
            var home = SignIn();
            // With the "d1" entry removed from the server's positions, the active device has no
            // position. The view model then reports IsEmptyDevicePosition with no pins and raises
            // no toast.
            _app.Server.State().Data["positions"].AsObject().Remove("d1");

            var position = OpenMap(home);
            Assert.True(position.IsEmptyDevicePosition);
            Assert.Empty(position.Map.Pins);
            Assert.Empty(_app.Toasts.Skip(_toastsAtHome));
        }

        // The day is picked while the car's position is shown; the trips then listed are of that day.
        [Fact]
        public void TripOfAnotherDayIsDrawnOnTheMap()
        {
            var home = SignIn();
            OpenMap(home);
            // OpenMap returns the position view model, but PickDateCommand belongs to the
            // MapView's own view model, so the page is read here.
            var mapView = (MapView)_app.Page;
            // PickDate comes from EventsTests through the static using. Yesterday is picked while
            // the position content is still shown.
            PickDate(_app, mapView.ViewModel.PickDateCommand, DateTime.Today.AddDays(-1));

            var trips = OpenTrips(mapView);
            // Lines formats each trip as start-finish, distance in km, then the addresses of both
            // ends.
            Assert.Equal(new[] { "11:00:00-11:25:00 9.8 км [55.7558, 37.6173] - [55.73, 37.58]" }, Lines(trips));

            // Selecting the first trip pushes a TrackPage. Its view model is read before the page
            // type is checked.
            _app.Tap(trips.SelectTrackCommand, trips.Tracks[0]);
            var track = _app.ViewModel<TrackPageViewModel>();
            Assert.IsType<TrackPage>(_app.Page);
            // The track's map may not exist yet, hence the null-conditional wait until at least
            // one polyline is drawn.
            _app.WaitUntil(() => track.Map?.Polylines.Count > 0, "the trip drawn");
            Assert.Equal("11:00:00 - 11:25:00", track.Title);
            // The start and end pins are labelled with their coordinates rather than with geocoded
            // addresses.
            Assert.Equal(new[] { "[55.7558, 37.6173]", "[55.73, 37.58]" }, track.Map.Pins.Select(p => p.Label));
            var line = Assert.Single(track.Map.Polylines);
            Assert.Equal(3, line.Positions.Count);
            Assert.Equal(Color.Green, line.StrokeColor);
            Assert.Empty(_app.Toasts.Skip(_toastsAtHome));
        }

        // Above 60 km/h a trip turns orange; a day picked on the list reloads it.
        [Fact]
        public void TripIsColouredBySpeedAndTheListFollowsTheDayPickedThere()
        {
            var home = SignIn();
            OpenMap(home);
            var mapView = (MapView)_app.Page;
            var trips = OpenTrips(mapView);
            // Today's seed holds two trips, and the first ends where the second starts.
            Assert.Equal(new[] { "11:05:00-11:20:00 7.4 км [55.7558, 37.6173] - [55.78, 37.67]", "20:45:00-21:25:00 12.1 км [55.78, 37.67] - [55.7558, 37.6173]" },
                Lines(trips));

            _app.Tap(trips.SelectTrackCommand, trips.Tracks[0]);
            var track = _app.ViewModel<TrackPageViewModel>();
            _app.WaitUntil(() => track.Map?.Polylines.Count > 0, "the trip drawn");
            // One trip is drawn as two polylines, one per colour. The orange part starts at
            // longitude 37.65.
            Assert.Equal(new[] { Color.Green, Color.Orange }, track.Map.Polylines.Select(p => p.StrokeColor));
            Assert.Equal(37.65, track.Map.Polylines[1].Positions[0].Longitude);

            // Back pops the TrackPage and returns to the same MapView instance, which still holds
            // the trip list view model.
            _app.Do(() => _app.Activity.OnBackPressed());
            Assert.Same(mapView, _app.Page);
            // Picking a day while the trip list is shown reloads the same TrackListMapViewModel,
            // so the earlier trips reference sees yesterday's data.
            PickDate(_app, mapView.ViewModel.PickDateCommand, DateTime.Today.AddDays(-1));
            // Tracks may be null while reloading, hence the null-conditional in the wait.
            _app.WaitUntil(() => trips.Tracks?.Count == 1, "yesterday's trip");
            Assert.Equal("11:00:00", trips.Tracks[0].StartTime);
            Assert.Empty(_app.Toasts.Skip(_toastsAtHome));
        }

        /// <summary>
        /// Wraps the shared sign-in from EventsTests and records the toast count, so each test
        /// checks only the toasts raised after it.
        /// </summary>
        private HomePage SignIn()
        {
            var home = EventsTests.SignIn(_app);
            _toastsAtHome = _app.Toasts.Count;
            return home;
        }

        /// <summary>The user allows the app the phone's location when asked (the phone keeps the answer).</summary>
        private static void AllowLocation()
        {
            // Blocks on the permission check. Only when the permission is not yet granted does it
            // set the permission request to answer Granted.
            if (Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().Result != PermissionStatus.Granted)
                StandIn.Answer("Permissions.RequestAsync", PermissionStatus.Granted);
        }

        private DevicePositionMapViewModel OpenMap(HomePage home)
        {
            // The MapView is found among the home page's children by type and must be the only
            // one. The tab switch runs through _app.Do.
            _app.Do(() => home.CurrentPage = home.Children.OfType<MapView>().Single());
            var mapView = (MapView)_app.Page;
            // Right after opening, the MapView's content is the position view. The cast fails if
            // another content is shown.
            var position = (DevicePositionMapViewModel)mapView.CurrentContentView.BindingContext;
            // Waits for both the map object and the end of loading, then for the app to go idle,
            // so later asserts start from a settled page.
            _app.WaitUntil(() => position.Map != null && !position.IsLoading, "the car's position");
            _app.WaitIdle();
            return position;
        }

        private TrackListMapViewModel OpenTrips(MapView mapView)
        {
            // Toggles the map menu's trip list button, found by its localized title.
            _app.Do(() => Find<ToggleButton>(mapView, b => b.Text == Strings.MapMenuTrackListTitle).SendClicked());
            // Opening the trip list first shows a tooltip page. Tapping its OK returns to the map,
            // whose content is then the trip list.
            _app.WaitUntil(() => _app.Page is TooltipTrackListPage, "the trips tooltip");
            _app.Tap(_app.ViewModel<TooltipTrackListPageViewModel>().TooltipOkCommand);
            return (TrackListMapViewModel)mapView.CurrentContentView.BindingContext;
        }

        private static string[] Lines(TrackListMapViewModel trips)
        {
            // Gives one string per track, e.g. "11:00:00-11:25:00 9.8 км [55.7558, 37.6173] -
            // [55.73, 37.58]".
            return trips.Tracks.Select(t => $"{t.StartTime}-{t.FinishTime} {t.Distance} км {t.TrackAddresses}").ToArray();
        }
    }
}
