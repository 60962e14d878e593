using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Plugin.FirebasePushNotification;
using TeltaVia.Resources;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Events;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.Events;
using TeltaVia.Views.State;
using TeltaVia.Views.Tooltip;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Map = Xamarin.Forms.GoogleMaps.Map;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// The Events tab: a day's events of the active device, another day picked on the calendar, an event expanded
    /// and shown on the map; and a push notification opened from outside the app.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class EventsTests
    {
        private const string ActiveDeviceKey = "TeltaVia.Services.Device.ActiveDevice.DeviceId";

        private readonly AppFixture _app;
        private int _toastsAtHome;

        public EventsTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void AnotherDaysEventIsExpandedAndShownOnTheMap()
        {
            var home = SignIn();
            var events = OpenEvents(home);
            Assert.Equal(new[] { "21:30 Охрана включена", "12:00 Метка обнаружена", "11:20 Двигатель заглушен", "11:05 Двигатель запущен" },
                Names(events));

            PickDate(_app, events.PickDateCommand, DateTime.Today.AddDays(-1));
            Assert.Equal(DateTime.Today.AddDays(-1), events.OccurredAt);
            Assert.Equal(new[] { "22:10 Охрана включена", "10:55 Охрана выключена" }, Names(events));

            StandIn.Answer("Geocoding.GetPlacemarksAsync", new[] { new Placemark { Thoroughfare = "Тверская улица", SubThoroughfare = "1" } });
            var guardOff = events.Events[1];
            _app.Tap(events.SelectEventCommand, guardOff);
            Assert.True(guardOff.IsExpanded);
            Assert.Equal("Тверская улица, 1", guardOff.AdditionalInfo);
            Assert.True(guardOff.IsShowEventOnMap);

            _app.Tap(guardOff.ShowEventOnMapCommand, guardOff);
            var page = Assert.IsType<EventMapPage>(_app.Page);
            Assert.Equal("Охрана выключена", _app.ViewModel<EventMapViewModel>().Title);
            var pin = Assert.Single(Find<Map>(page).Pins);
            Assert.Equal("Тверская улица, 1", pin.Label);
            Assert.Equal((55.7558, 37.6173), (pin.Position.Latitude, pin.Position.Longitude));
            AssertNoToasts();
        }

        [Fact]
        public void OpenedAlertSwitchesToItsDeviceOnTheEventsTab()
        {
            var home = SignIn();
            LeaveTheApp();
            OpenNotification(new Dictionary<string, object> { { "deviceId", "d2" }, { "type", "alert" } });

            Assert.Same(_app.Activity, ActivityLauncher.Activities.Single());   // the app came back to the front
            _app.WaitUntil(() => _app.Page is TooltipEventsPage, "the events tooltip");
            _app.Tap(_app.ViewModel<TooltipEventsPageViewModel>().TooltipOkCommand);
            Assert.IsType<EventsView>(home.CurrentPage);
            Assert.Equal("d2", Preferences.Get(ActiveDeviceKey, null));
            var events = (EventsPageViewModel)home.CurrentPage.BindingContext;
            _app.WaitUntil(() => events.Events.Count == 1, "the beacon's events");
            Assert.Equal("Нет связи с GSM-сетью", events.Events[0].Name);
            AssertNoToasts();
        }

        // Opened while the app is in front, or without a device, a notification does nothing; one of another type
        // only switches the device.
        [Fact]
        public void NotificationInFrontWithoutDeviceOrAlertKeepsTheStateTab()
        {
            var home = SignIn();
            OpenNotification(new Dictionary<string, object> { { "deviceId", "d2" }, { "type", "alert" } });
            Assert.Equal("d1", Preferences.Get(ActiveDeviceKey, null));
            Assert.IsType<StateView>(home.CurrentPage);

            LeaveTheApp();
            OpenNotification(new Dictionary<string, object> { { "type", "alert" } });
            Assert.Equal("d1", Preferences.Get(ActiveDeviceKey, null));

            LeaveTheApp();
            OpenNotification(new Dictionary<string, object> { { "deviceId", "d2" }, { "type", "news" } });
            Assert.Equal("d2", Preferences.Get(ActiveDeviceKey, null));
            Assert.IsType<StateView>(home.CurrentPage);
            Assert.Same(home, _app.Stack.Single());
        }

        // The Alarm events have no toggle and stay; the others come and go with theirs.
        [Fact]
        public void TypeTogglesShowAndHideTheirEvents()
        {
            var events = OpenEvents(SignIn());
            var view = (EventsView)_app.Page;

            _app.Do(() => Find<ToggleButton>(view, b => b.Text == Strings.StatusTitle).SendClicked());
            Assert.True(events.HasStatusFilter);
            Assert.Contains("16:40 Сработал датчик наклона", Names(events));

            _app.Do(() => Find<ToggleButton>(view, b => b.Text == Strings.ActionsTitle).SendClicked());
            Assert.False(events.HasActionFilter);
            Assert.Equal(new[] { "21:30 Охрана включена", "16:40 Сработал датчик наклона", "11:20 Двигатель заглушен", "11:05 Двигатель запущен" },
                Names(events));
        }

        // Sensor lines come above the address (the coordinates when no address is found); one event is open at a
        // time, and a second tap closes it.
        [Fact]
        public void OneEventExpandsAtATimeWithItsSensorsAboveTheAddress()
        {
            var events = OpenEvents(SignIn());
            var started = events.Events.Single(e => e.Name == "Двигатель запущен");
            var stopped = events.Events.Single(e => e.Name == "Двигатель заглушен");

            _app.Tap(events.SelectEventCommand, started);
            Assert.Equal("Температура двигателя: 24°C" + Environment.NewLine + Environment.NewLine + "[55.7558, 37.6173]",
                started.AdditionalInfo);

            _app.Tap(events.SelectEventCommand, stopped);
            Assert.True(stopped.IsExpanded);
            Assert.False(started.IsExpanded);
            Assert.Null(started.AdditionalInfo);

            _app.Tap(events.SelectEventCommand, stopped);
            Assert.False(stopped.IsExpanded);
            AssertNoToasts();
        }

        // Offline, a day not loaded before is empty, a loaded day comes from the cache and events don't expand;
        // back online, the day shown reloads. A cancelled calendar keeps the day.
        [Fact]
        public void OfflineShowsOnlyLoadedDaysAndTheListReloadsOnReconnect()
        {
            var events = OpenEvents(SignIn());
            var yesterday = DateTime.Today.AddDays(-1);
            try
            {
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.None);
                PickDate(_app, events.PickDateCommand, yesterday);
                Assert.Empty(events.Events);

                PickDate(_app, events.PickDateCommand, DateTime.Today);
                Assert.Equal(4, events.Events.Count);
                _app.Tap(events.SelectEventCommand, events.Events[0]);
                Assert.False(events.Events[0].IsExpanded);

                PickDate(_app, events.PickDateCommand, yesterday);
                _app.Tap(events.PickDateCommand);
                var dialog = (DatePickerDialog)ActivityLauncher.Dialogs.Last();
                _app.Do(() => dialog.GetButton((int)DialogButtonType.Negative).PerformClick());
                Assert.Equal(yesterday, events.OccurredAt);
            }
            finally
            {
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.Internet);
            }

            _app.WaitUntil(() => events.Events.Count == 2, "yesterday's events after the reconnect");
            _app.WaitIdle();
            AssertNoToasts();
        }

        /// <summary>The seed account signed in on a first run, the start-up pages closed: the home page's State tab.</summary>
        internal static HomePage SignIn(AppFixture app)
        {
            app.SignIn();
            return Assert.IsType<HomePage>(app.Page.Parent);
        }

        /// <summary>The calendar of the toolbar: the day picked and OK tapped.</summary>
        internal static void PickDate(AppFixture app, System.Windows.Input.ICommand pickDate, DateTime date)
        {
            app.Tap(pickDate);
            var dialog = (DatePickerDialog)ActivityLauncher.Dialogs.Last();
            dialog.DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
            app.Do(() => dialog.GetButton((int)DialogButtonType.Positive).PerformClick());
        }

        internal static T Find<T>(Element element, Func<T, bool> match = null) where T : Element
        {
            if (element is T found && (match == null || match(found)))
                return found;
            return ((IElementController)element).LogicalChildren.Select(c => Find(c, match)).FirstOrDefault(c => c != null);
        }

        private HomePage SignIn()
        {
            var home = SignIn(_app);
            _toastsAtHome = _app.Toasts.Count;
            return home;
        }

        /// <summary>No toast since the home page was reached (an app of a previous run may toast while it stops).</summary>
        private void AssertNoToasts()
        {
            Assert.Empty(_app.Toasts.Skip(_toastsAtHome));
        }

        private EventsPageViewModel OpenEvents(HomePage home)
        {
            _app.Do(() => home.CurrentPage = home.Children.OfType<EventsView>().Single());
            _app.WaitUntil(() => _app.Page is TooltipEventsPage, "the events tooltip");
            _app.Tap(_app.ViewModel<TooltipEventsPageViewModel>().TooltipOkCommand);
            return _app.ViewModel<EventsPageViewModel>();
        }

        /// <summary>The home screen comes up over the app, which goes to sleep.</summary>
        private void LeaveTheApp()
        {
            ActivityLauncher.Start<Activity>();
            _app.WaitIdle();
        }

        /// <summary>The user taps a notification of the push service: it brings the app to the front.</summary>
        private void OpenNotification(IDictionary<string, object> data)
        {
            _app.Do(() => ((FirebasePushNotificationManager)CrossFirebasePushNotification.Current).OpenNotification(data));
        }

        private static string[] Names(EventsPageViewModel events)
        {
            return events.Events.Select(e => e.OccurredAtWithOffset.ToString("HH:mm") + " " + e.Name).ToArray();
        }
    }
}
