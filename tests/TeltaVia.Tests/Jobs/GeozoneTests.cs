/*
 * Covers the geozone screens that are reached from the main menu: listing, deleting with a
 * confirmation, and creating or editing a zone on the map. Each test signs in through OpenGeozones
 * and then checks both the view models and the server's geozone array, which Geozones reads
 * straight from the server state. A new zone starts as a square reaching 0.01° out from the car's
 * seed position; a map tap recentres it and a corner-pin drag moves one corner. The tests expect
 * the app to save a zone only when it has a name of Latin letters and digits. Toasts counts only
 * those shown since the sign-in, so earlier tests can't affect its checks.
 */
using System.Linq;
using System.Text.Json.Nodes;
using TeltaVia.Resources;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Maps;
using TeltaVia.Views;
using TeltaVia.Views.Maps;
using Server;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// The geozones of the car's account (J36, J37): menu "Геозоны" lists them; a row's delete button deletes one
    /// after a confirmation; "Добавить геозону" opens a new zone around the car on the map, a map tap moves it, a
    /// dragged corner pin resizes it, "Настройки" sets its flags, "Сохранить" creates it; a tapped row is edited the
    /// same way.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class GeozoneTests
    {
        private readonly AppFixture _app;

        public GeozoneTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void ListThenDeleteTheSeedZone()
        {
            var list = OpenGeozones();
            var home = Assert.Single(list.Geozones);
            Assert.Equal("Home", home.Name);
            Assert.True(list.HasData);

            // Queues OK for the delete confirmation that the next tap raises.
            _app.Answer(Strings.OkText);
            _app.Tap(list.DeleteGeozoneCommand, home);

            Assert.Contains(_app.Lines, l => l.StartsWith("[alert] " + Strings.DeleteGeozoneConfirmationTitle));
            Assert.Equal(new[] { Strings.GeozoneDeletedMessage }, Toasts);
            Assert.Empty(list.Geozones);
            Assert.False(list.HasData);
            // The delete reached the server too, which now has no geozones.
            Assert.Empty(Geozones());
        }

        [Fact]
        public void CancelledDeleteKeepsTheZone()
        {
            var list = OpenGeozones();
            // No answer is queued for the confirmation this time, and the test expects the zone to
            // stay in the list and on the server.
            _app.Tap(list.DeleteGeozoneCommand, list.Geozones.Single());

            Assert.Empty(Toasts);
            Assert.Single(list.Geozones);
            Assert.Single(Geozones());
        }

        [Fact]
        public void CreateAroundTheCarMoveSetUpAndSave()
        {
            var list = OpenGeozones();
            // A null parameter asks for a new zone instead of editing an existing one.
            _app.Tap(list.CreateGeozoneCommand, null);
            var page = Assert.IsType<GeozonePage>(_app.Page);
            var zone = page.GeozonePageViewModel;
            // The map is built only after the car's position loads, so the test waits for it.
            _app.WaitUntil(() => page.Map != null, "the map with the new zone");
            // A square of 0.01° each way around the car (the seed puts d1 at 55.7558, 37.6173).
            Assert.Equal(55.7458, zone.Points[0].Latitude, 6);
            Assert.Equal(37.6273, zone.Points[1].Longitude, 6);
            // One pin per opposite corner of the square, and one polygon for the zone.
            Assert.Equal(2, page.Map.Pins.Count);
            Assert.Single(page.Map.Polygons);

            _app.Do(() => page.Map.SendMapClicked(new Position(56.0, 38.0)));
            // A tap at 56.0, 38.0 recentres the square: 56.0 - 0.01 = 55.99 and 38.0 + 0.01 =
            // 38.01. The first pin moves to the lower corner, 55.99, 37.99.
            Assert.Equal(55.99, zone.Points[0].Latitude, 6);
            Assert.Equal(38.01, zone.Points[1].Longitude, 6);
            Assert.Equal(new Position(55.99, 37.99), page.Map.Pins[0].Position);
            Assert.Contains(new Position(56.01, 38.01), page.Map.Polygons.Single().Positions);
            // Dragging the second pin moves only that corner, which the saved longitude of 38.03
            // confirms.
            _app.Do(() => page.Map.SendPinDragging(page.Map.Pins[1], new Position(56.02, 38.03)));

            _app.Tap(zone.SetupGeozoneCommand);
            var setup = _app.ViewModel<GeozoneSetupPageViewModel>();
            // Both flags are on for a new zone; the test turns them off to check that the setup
            // page's values reach the server.
            Assert.True(setup.IsActive);
            Assert.True(setup.IsSms);
            _app.Do(() =>
            {
                setup.IsActive = false;
                setup.IsSms = false;
            });
            _app.Tap(setup.SaveCommand);
            // Saving the setup returns to the zone page, not to the list.
            Assert.Same(page, _app.Page);

            _app.Do(() => zone.GeozoneName = "Work2");
            _app.Tap(zone.SaveGeozoneCommand);

            Assert.IsType<GeozoneListPage>(_app.Page);
            Assert.Equal(new[] { Strings.GeozoneCreatedMessage }, Toasts);
            Assert.Equal(new[] { "Home", "Work2" }, list.Geozones.Select(g => g.Name));
            var saved = Geozones().Single(g => (string)g["name"] == "Work2");
            // The new zone is stored under the account of the signed-in user.
            Assert.Equal("pa1", (string)saved["providerAccountId"]);
            Assert.False((bool)saved["isActive"]);
            Assert.False((bool)saved["isSms"]);
            Assert.Equal(55.99, (double)saved["points"][0]["latitude"], 6);
            Assert.Equal(38.03, (double)saved["points"][1]["longitude"], 6);
        }

        [Fact]
        public void EditRenamesAndDragsACorner()
        {
            var list = OpenGeozones();
            _app.Tap(list.SelectGeozoneCommand, list.Geozones.Single());
            var page = Assert.IsType<GeozonePage>(_app.Page);
            var zone = page.GeozonePageViewModel;
            _app.WaitUntil(() => page.Map != null, "the map with the zone");
            Assert.Equal("Home", zone.GeozoneName);
            // The seed Home zone has the same square around the car, so one of its corners is
            // 55.7458, 37.6273.
            Assert.Contains(new Position(55.7458, 37.6273), page.Map.Polygons.Single().Positions);

            _app.Do(() => page.Map.SendPinDragging(page.Map.Pins[1], new Position(55.8, 37.7)));
            Assert.Contains(new Position(55.8, 37.7), page.Map.Polygons.Single().Positions);
            _app.Do(() => zone.GeozoneName = "Dacha");
            _app.Tap(zone.SaveGeozoneCommand);

            Assert.IsType<GeozoneListPage>(_app.Page);
            Assert.Equal(new[] { Strings.GeozoneUpdatedMessage }, Toasts);
            Assert.Equal("Dacha", list.Geozones.Single().Name);
            var saved = Geozones().Single();
            Assert.Equal("Dacha", (string)saved["name"]);
            // The id stays g1, so the save updated the seed zone and did not create a second one.
            Assert.Equal("g1", (string)saved["id"]);
            // isActive keeps its seeded value, since the edit changed only the name and one
            // corner.
            Assert.True((bool)saved["isActive"]);
            Assert.Equal(55.8, (double)saved["points"][1]["latitude"], 6);
            Assert.Equal(37.7, (double)saved["points"][1]["longitude"], 6);
        }

        // On the second account's car (d4, Pandora), placed by the seed at 59.9343, 30.3351.
        [Fact]
        public void NameIsRequiredAndTakesOnlyLatinLettersAndDigits()
        {
            // Signs in with the second seed account, so the new zone is placed around that
            // account's car.
            var list = OpenGeozones("79990003344", "password2");
            _app.Tap(list.CreateGeozoneCommand, null);
            var page = Assert.IsType<GeozonePage>(_app.Page);
            var zone = page.GeozonePageViewModel;
            _app.WaitUntil(() => page.Map != null, "the map with the new zone");
            // 59.9343 - 0.01 = 59.9243, the lower edge of the square around that car.
            Assert.Equal(59.9243, zone.Points[0].Latitude, 6);

            // Three save attempts: with no name, then with a Cyrillic name, then with a name
            // containing a space. Each is rejected with a toast, and the page stays open.
            _app.Tap(zone.SaveGeozoneCommand);
            _app.Do(() => zone.GeozoneName = "Дача 2");
            _app.Tap(zone.SaveGeozoneCommand);
            _app.Do(() => zone.GeozoneName = "Work 2");
            _app.Tap(zone.SaveGeozoneCommand);

            Assert.Equal(new[] { Strings.GeozoneNameRequiredMessage, Strings.GeozoneNameInvalidMessage, Strings.GeozoneNameInvalidMessage },
                Toasts);
            Assert.Same(page, _app.Page);
            // The server still holds only the seed zone, so no rejected save created one.
            Assert.Single(Geozones());
        }

        // With no known position of the car a new zone has nowhere to go: an error toast and no map.
        [Fact]
        public void NewZoneWithoutACarPositionShowsTheErrorAndNoMap()
        {
            var list = OpenGeozones();
            // Removing the car's position before the tap leaves the new zone with no centre.
            _app.Server.State().Data["positions"].AsObject().Remove("d1");
            _app.Tap(list.CreateGeozoneCommand, null);
            var page = Assert.IsType<GeozonePage>(_app.Page);

            _app.WaitUntil(() => Toasts.Length > 0, "the error toast");
            // Waiting until the app is idle lets any late page work finish, so the null map and
            // points below are the final state.
            _app.WaitIdle();
            Assert.Null(page.Map);
            Assert.Null(page.GeozonePageViewModel.Points);
            Assert.Same(page, _app.Page);
        }

        /// <summary>Signs in (the seed account unless another is given), closes the first-run popups and taps the menu's "Геозоны".</summary>
        private GeozoneListPageViewModel OpenGeozones(string login = AppFixture.SeedLogin, string password = AppFixture.SeedPassword)
        {
            _app.SignIn(login, password);

            // The main menu's view model is the binding context of the main page's flyout.
            var menu = (MainMenuViewModel)((MainPage)App.Current.MainPage).Flyout.BindingContext;
            _app.Tap(menu.SelectItemCommand, menu.Items.Single(i => i.Title == Strings.GeozonesTitle));
            Assert.IsType<GeozoneListPage>(_app.Page);
            return _app.ViewModel<GeozoneListPageViewModel>();
        }

        /// <summary>
        /// Reads the server's geozone array directly, with the zones of every account, and skips
        /// any entry that isn't a JSON object.
        /// </summary>
        private JsonObject[] Geozones() => _app.Server.State().Data["geozones"].AsArray().OfType<JsonObject>().ToArray();

        /// <summary>The toasts since the sign-in.</summary>
        private string[] Toasts => _app.ToastsSinceSignIn().ToArray();
    }
}
