using System;
using System.Linq;
using System.Text.Json.Nodes;
using Server;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Resources;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Commands;
using TeltaVia.ViewModels.Settings;
using TeltaVia.ViewModels.State;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.Commands;
using TeltaVia.Views.Settings;
using TeltaVia.Views.State;
using TeltaVia.Views.Tooltip;
using Xamarin.Essentials;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// The home tabs with the seed car (MagicSystems): the State tab, commands from the Control tab and from quick
    /// access, the command settings, and how a command's transport is chosen.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StateControlTests
    {
        private readonly AppFixture _app;

        public StateControlTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// A first run up to the State tab: login, the state tooltip and the update page closed. The arrangement runs
        /// on the fresh server before login.
        /// </summary>
        internal static HomePage OpenHome(AppFixture app, Action<ServerState> arrange = null)
        {
            app.Start();
            if (arrange != null)
            {
                var server = app.Server.State();
                lock (server)
                    arrange(server);
            }
            app.Login();
            app.WaitUntil(() => app.Page is TooltipStatePage, "the state tooltip");
            app.Tap(app.ViewModel<TooltipStatePageViewModel>().TooltipOkCommand);
            app.WaitUntil(() => app.Page is UpdatePage, "the update page");
            app.Tap(app.ViewModel<UpdatePageViewModel>().CloseCommand);
            app.WaitUntil(() => app.Page is StateView, "the State tab");
            return (HomePage)app.Page.Parent;
        }

        /// <summary>Taps the Control tab and closes its tooltip when one comes (MagicSystems).</summary>
        internal static ControlPageViewModel OpenControlTab(AppFixture app, HomePage home)
        {
            app.Do(() => home.CurrentPage = home.Children.OfType<ControlView>().Single());
            if (App.IsProviderMagicSystems)
            {
                app.WaitUntil(() => app.Page is TooltipControlPage, "the control tooltip");
                app.Tap(app.ViewModel<TooltipControlPageViewModel>().TooltipOkCommand);
            }
            app.WaitUntil(() => app.Page is ControlView, "the Control tab");
            var control = app.ViewModel<ControlPageViewModel>();
            app.WaitUntil(() => control.Commands?.Count > 0, "the commands");
            return control;
        }

        internal static StatePageViewModel OpenStateTab(AppFixture app, HomePage home)
        {
            app.Do(() => home.CurrentPage = home.Children.OfType<StateView>().Single());
            return app.ViewModel<StatePageViewModel>();
        }

        internal static CommandViewModel Command(ControlPageViewModel control, string id)
        {
            return control.Commands.Single(c => c.Id == id);
        }

        /// <summary>The ids of the commands the server was sent, in order.</summary>
        internal static string[] SentCommands(AppFixture app)
        {
            var server = app.Server.State();
            lock (server)
                return server.List("commandStatuses").Select(s => (string)s["_commandId"]).ToArray();
        }

        internal static SmsMessage[] ComposedSms()
        {
            return StandIn.Requests.Where(r => r.Api == "Sms.ComposeAsync").Select(r => (SmsMessage)r.Argument).ToArray();
        }

        private JsonObject MainStates(string deviceId)
        {
            return (JsonObject)_app.Server.State().Data["states"][deviceId]["mainStates"];
        }

        [Fact]
        public void StateTabShowsTheGuardStateAndParametersAndFollowsTheServer()
        {
            var home = OpenHome(_app);
            var state = _app.ViewModel<StatePageViewModel>();

            Assert.Equal("Лада Веста", state.VehicleName);
            Assert.True(state.GuardState.IsVisible);
            Assert.Equal(GuardState.Guard.Name, state.GuardState.Text);
            Assert.Equal("car_blue", ((CarState)state.DeviceState.VehicleState).Body);
            Assert.Equal("9", state.DeviceState.ParameterStates.Single(p => p.Key == "satelites").Value);
            Assert.Equal(DateTime.Today, state.DeviceTime.Date);
            Assert.True(state.HasNextDevice);

            // The car's ignition goes on: the next poll (every 5 s) shows it.
            var server = _app.Server.State();
            lock (server)
                MainStates("d1")["ign"] = true;
            _app.WaitUntil(() => state.GuardState.Text == GuardState.IgnitionOn.Name, "the polled state");
            Assert.True(((CarState)state.DeviceState.VehicleState).IsSmoke);
            Assert.Same(home, _app.Page.Parent);
        }

        [Fact]
        public void NextDeviceButtonShowsTheBeaconWithItsSimFreeze()
        {
            var today = DateTimeOffset.UtcNow.Date;
            OpenHome(_app, server =>
            {
                ((JsonObject)server.Data["states"]["d2"]["mainStates"])["online"] = false;
                var freeze = server.List("simCardOrders").OfType<JsonObject>().Single(o => (string)o["id"] == "ord2");
                freeze["startServiceDate"] = new DateTimeOffset(today.AddDays(-1)).ToUnixTimeSeconds();
                freeze["endServiceDate"] = new DateTimeOffset(today.AddDays(9)).ToUnixTimeSeconds();
            });
            var state = _app.ViewModel<StatePageViewModel>();
            Assert.False(state.IsFreezeDevice);

            _app.Tap(state.SwitchToNextDevice);

            _app.WaitUntil(() => state.DeviceState.ParameterStates.Any(p => p.Key == "satelites" && p.Value == "6"), "the beacon's state");
            Assert.Equal("d2", Preferences.Get("TeltaVia.Services.Device.ActiveDevice.DeviceId", null));
            Assert.False(state.DeviceState.IsOnline);
            _app.WaitUntil(() => state.IsFreezeDevice, "the freeze label");
            Assert.Equal($"Заморозка с {today.AddDays(-1):d} по {today.AddDays(9):d}", state.FreezingText);
        }
    }
}
