/*
 * Drives the home page's State and Control tabs against the fixture's server state and checks what
 * the screens show and which commands reach the server or the SMS composer. OpenHome,
 * OpenControlTab and OpenStateTab lead to a tab and return its page or view model. SentCommands
 * reads the server's command statuses under a lock on the state, and ComposedSms reads the
 * recorded SMS compose requests. Each test starts the app itself, through OpenHome or SignIn;
 * OpenHome can seed the server through a callback that runs before login. The constructor receives
 * the collection's AppFixture, so a test that switches the network off restores it in a finally
 * block.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Server;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Models.Settings.CustomNodes;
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
using Android.App;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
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
        /// <summary>
        /// Starts and drives the app and gives access to the server's state.
        /// </summary>
        private readonly AppFixture _app;

        /// <summary>
        /// xUnit passes the collection's AppFixture to each instance of this class.
        /// </summary>
        public StateControlTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// A first run up to the State tab: login, the state tooltips and the update page closed. The arrangement runs
        /// on the fresh server before login.
        /// </summary>
        internal static HomePage OpenHome(AppFixture app, Action<ServerState> arrange = null)
        {
            app.Start();
            // Without an arrangement the seed data is used as it is.
            if (arrange != null)
            {
                var server = app.Server.State();
                // Every read and write of the server state in these tests locks the object State()
                // returns, so the arrangement does not interleave with other access that takes the
                // same lock.
                lock (server)
                    arrange(server);
            }
            app.Login();
            // On a first run, login ends on the state hint. CloseFirstUsePages then dismisses the
            // hints and the update page.
            app.WaitUntil(() => app.Page is TooltipStatePage, "the state hint");
            app.CloseFirstUsePages();
            // Once those pages are closed the current page is a tab of the home page, so its
            // parent is the HomePage; the cast throws if it is not.
            return (HomePage)app.Page.Parent;
        }

        /// <summary>Taps the Control tab and closes its tooltip on the first visit (MagicSystems only).</summary>
        internal static ControlPageViewModel OpenControlTab(AppFixture app, HomePage home, bool firstVisit = true)
        {
            // Single throws unless the home page holds exactly one ControlView tab.
            app.Do(() => home.CurrentPage = home.Children.OfType<ControlView>().Single());
            // The Control tab's tooltip appears only for MagicSystems and only on a first visit,
            // so callers that come back to the tab pass false; waiting for a tooltip that does not
            // come would fail.
            if (firstVisit && App.IsProviderMagicSystems)
            {
                app.WaitUntil(() => app.Page is TooltipControlPage, "the control tooltip");
                app.Tap(app.ViewModel<TooltipControlPageViewModel>().TooltipOkCommand);
            }
            app.WaitUntil(() => app.Page is ControlView, "the Control tab");
            var control = app.ViewModel<ControlPageViewModel>();
            // With ?. a null command list counts as not yet loaded, because null > 0 is false.
            app.WaitUntil(() => control.Commands?.Count > 0, "the commands");
            return control;
        }

        /// <summary>
        /// Switches to the State tab and returns its view model without waiting for any data.
        /// </summary>
        internal static StatePageViewModel OpenStateTab(AppFixture app, HomePage home)
        {
            app.Do(() => home.CurrentPage = home.Children.OfType<StateView>().Single());
            return app.ViewModel<StatePageViewModel>();
        }

        /// <summary>
        /// Single throws when the id is missing, for example after the server hides that command,
        /// or when it appears twice.
        /// </summary>
        internal static CommandViewModel Command(ControlPageViewModel control, string id)
        {
            return control.Commands.Single(c => c.Id == id);
        }

        /// <summary>The ids of the commands the server was sent, in order.</summary>
        internal static string[] SentCommands(AppFixture app)
        {
            // Each command that reaches the server leaves one entry in "commandStatuses"; their
            // _commandId values keep the order of sending, such as c202, c201, c202.
            var server = app.Server.State();
            lock (server)
                return server.List("commandStatuses").Select(s => (string)s["_commandId"]).ToArray();
        }

        /// <summary>
        /// Requests keeps every earlier call, so tests take the count before an action and then
        /// wait for it to grow.
        /// </summary>
        internal static SmsMessage[] ComposedSms()
        {
            // The app does not send texts itself; each Sms.ComposeAsync call carries the
            // SmsMessage handed to the SMS app, here in call order.
            return StandIn.Requests.Where(r => r.Api == "Sms.ComposeAsync").Select(r => (SmsMessage)r.Argument).ToArray();
        }

        /// <summary>
        /// Callers hold the server lock; the node is part of the server's data, so writing to it
        /// changes what the app reads on its next poll.
        /// </summary>
        private JsonObject MainStates(string deviceId)
        {
            return (JsonObject)_app.Server.State().Data["states"][deviceId]["mainStates"];
        }

        [Fact]
        public void StateTabShowsTheGuardStateAndParametersAndFollowsTheServer()
        {
            var home = OpenHome(_app);
            var state = _app.ViewModel<StatePageViewModel>();

            // Seed values of car d1: its name, armed, with nine satellites.
            Assert.Equal("Лада Веста", state.VehicleName);
            Assert.True(state.GuardState.IsVisible);
            Assert.Equal(GuardState.Guard.Name, state.GuardState.Text);
            // An armed car is drawn with the blue body; after disarming it turns white.
            Assert.Equal("car_blue", ((CarState)state.DeviceState.VehicleState).Body);
            Assert.Equal("9", state.DeviceState.ParameterStates.Single(p => p.Key == "satelites").Value);
            // The server's "12.6", in the phone's culture.
            Assert.Equal($"{12.6:0.##}В", state.DeviceState.ParameterStates.Single(p => p.Key == "voltage").Value);
            Assert.Equal(DateTime.Today, state.DeviceTime.Date);
            // The seed account has a second device, d2, so the next-device button is offered.
            Assert.True(state.HasNextDevice);

            // The car's ignition goes on: the next poll (every 5 s) shows it.
            var server = _app.Server.State();
            // Turns the ignition on at the server; the app sees it only after it polls again.
            lock (server)
                MainStates("d1")["ign"] = true;
            _app.WaitUntil(() => state.GuardState.Text == GuardState.IgnitionOn.Name, "the polled state");
            // With the ignition on, the car image shows smoke.
            Assert.True(((CarState)state.DeviceState.VehicleState).IsSmoke);
            // The polled update refreshes the tab in place; no page is pushed on top of the home
            // page.
            Assert.Same(home, _app.Page.Parent);
        }

        [Fact]
        public void NextDeviceButtonShowsTheBeaconWithItsSimFreeze()
        {
            // The freeze dates are built from today's UTC date.
            var today = DateTimeOffset.UtcNow.Date;
            // Device d2 is made offline, and its SIM order ord2 is set, in Unix seconds, to run
            // from yesterday to nine days ahead, so today falls inside the freeze.
            OpenHome(_app, server =>
            {
                ((JsonObject)server.Data["states"]["d2"]["mainStates"])["online"] = false;
                var freeze = server.List("simCardOrders").OfType<JsonObject>().Single(o => (string)o["id"] == "ord2");
                freeze["startServiceDate"] = new DateTimeOffset(today.AddDays(-1)).ToUnixTimeSeconds();
                freeze["endServiceDate"] = new DateTimeOffset(today.AddDays(9)).ToUnixTimeSeconds();
            });
            var state = _app.ViewModel<StatePageViewModel>();
            // The first device, d1, has no freeze label.
            Assert.False(state.IsFreezeDevice);

            _app.Tap(state.SwitchToNextDevice);

            // d2 reports 6 satellites where d1 reports 9, so this value shows that the switch has
            // landed.
            _app.WaitUntil(() => state.DeviceState.ParameterStates.Any(p => p.Key == "satelites" && p.Value == "6"), "the beacon's state");
            // The active device is stored in Preferences, so the choice outlasts the page.
            Assert.Equal("d2", Preferences.Get("TeltaVia.Services.Device.ActiveDevice.DeviceId", null));
            Assert.False(state.DeviceState.IsOnline);
            _app.WaitUntil(() => state.IsFreezeDevice, "the freeze label");
            // Both dates use the short date format "d" of the current culture.
            Assert.Equal($"Заморозка с {today.AddDays(-1):d} по {today.AddDays(9):d}", state.FreezingText);
        }

        [Fact]
        public void ControlTabSendsOverTheInternetWithTheCCodeAndBySmsOnALongPress()
        {
            var home = OpenHome(_app);
            var control = OpenControlTab(_app, home);

            // A tap on "Снять с охраны" (it needs the C-code): the C-code page asks for it.
            _app.Tap(control.ExecuteCommand, Command(control, "c202"));
            // c202 needs the C-code, so a tap opens the C-code page instead of sending at once.
            _app.WaitUntil(() => _app.Page is CCodePage, "the C-code page");
            var ccode = _app.ViewModel<CCodePageViewModel>();
            // Six digits are accepted; the next test shows that five are refused.
            _app.Do(() => ccode.CCode = "123456");
            _app.Tap(ccode.OkCommand);

            _app.WaitUntil(() => SentCommands(_app).Contains("c202"), "the command on the server");
            var server = _app.Server.State();
            lock (server)
            {
                // The server applied the command: the guard flag is off, and the newest event
                // carries the disarm message.
                Assert.False((bool)MainStates("d1")["guard"]);
                Assert.Equal("Охрана выключена", (string)server.List("events").Last()["provider"]["message"]);
            }
            _app.WaitUntil(() => _app.Toasts.Contains(Strings.CommandSentMessage), "the sent toast");

            var state = OpenStateTab(_app, home);
            _app.WaitUntil(() => !state.GuardState.IsVisible, "the disarmed car");
            // After the disarm the guard label is hidden and the body turns from car_blue to
            // car_white.
            Assert.Equal("car_white", ((CarState)state.DeviceState.VehicleState).Body);

            // A long press on "Запросить баланс" (it has an SMS form): the SMS app opens with its text to the device.
            control = OpenControlTab(_app, home, false);
            var composed = ComposedSms().Length;
            // A long press on c5 composes an SMS to the device's number instead of sending over
            // the internet.
            _app.Tap(control.ExecuteLongClickCommand, Command(control, "c5"));
            _app.WaitUntil(() => ComposedSms().Length > composed, "the SMS composer");
            var sms = ComposedSms().Last();
            Assert.Equal("BALANCE", sms.Body);
            Assert.Equal(new[] { "+79991112233" }, sms.Recipients);
            // The SMS route leaves no command status on the server.
            Assert.DoesNotContain("c5", SentCommands(_app));

            // The server hides "Запросить баланс"; the user pulls the list down.
            lock (server)
                ((JsonArray)server.Map("commands")["MagicSystems"]).Single(c => (string)c["id"] == "c5")["visible"] = false;
            var list = EventsTests.Find<Xamarin.Forms.ListView>(_app.Page);
            // Raises a pull-to-refresh on the list, so the commands are loaded again from the
            // server.
            _app.Do(() => ((Xamarin.Forms.IListViewController)list).SendRefreshing());
            // The check runs right after Do, so the test counts on the reload being finished by
            // then.
            Assert.DoesNotContain(control.Commands, c => c.Id == "c5");
            Assert.False(list.IsRefreshing);
        }

        [Fact]
        public void CCodePromptRefusesAnInvalidCodeAndTheSavedCodeIsNotAskedAgain()
        {
            var control = OpenControlTab(_app, OpenHome(_app));

            _app.Tap(control.ExecuteCommand, Command(control, "c202"));
            _app.WaitUntil(() => _app.Page is CCodePage, "the C-code page");
            var ccode = _app.ViewModel<CCodePageViewModel>();
            // Five digits are refused.
            _app.Do(() => ccode.CCode = "12345");
            _app.Tap(ccode.OkCommand);
            // Alerts are logged in Lines with the "[alert] " prefix; the prompt stays open and
            // nothing is sent.
            Assert.Contains(_app.Lines, l => l.StartsWith("[alert] ") && l.Contains(Strings.InvalidCCodeText));
            Assert.IsType<CCodePage>(_app.Page);
            Assert.Empty(SentCommands(_app));

            _app.Do(() => ccode.CCode = "123456");
            _app.Tap(ccode.OkCommand);
            _app.WaitUntil(() => SentCommands(_app).Length == 1, "the disarm command");

            // Armed again and disarmed: the stored C-code goes with the command, no page asks for it.
            _app.Tap(control.ExecuteCommand, Command(control, "c201"));
            _app.Tap(control.ExecuteCommand, Command(control, "c202"));
            _app.WaitUntil(() => SentCommands(_app).Length == 3, "the second disarm command");
            Assert.Equal(new[] { "c202", "c201", "c202" }, SentCommands(_app));
            // The log shows the C-code page exactly once: the first disarm asked, the second did
            // not.
            Assert.Single(_app.Lines, l => l == "[page] CCodePage");
            var server = _app.Server.State();
            lock (server)
                Assert.False((bool)MainStates("d1")["guard"]);
        }

        [Fact]
        public void ALauncherShortcutOpensTheAppAndSendsItsCommandAsTheControlTabDoes()
        {
            // SignIn leads past the first-use pages that OpenHome closes by hand.
            _app.SignIn();
            _app.OpenSettings();
            _app.OpenCell(Strings.AppActionsPageTitle);
            _app.WaitUntil(() => !_app.ViewModel<AppActionsSettingsPageViewModel>().IsRefreshViewLoading, "the commands");
            // Switching on the app-action cell for "Снять" puts one launcher shortcut on the home
            // screen.
            _app.Set(SettingsSteps.Cell<AiForms.Renderers.SwitchCell>(SettingsSteps.Cells(_app.Page), "Снять"), c => c.On = true);
            _app.WaitUntil(() => ActivityLauncher.Shortcuts.Count == 1, "the shortcut on the home screen");

            // The shortcut starts the app anew; "Снять с охраны" needs the C-code, which the C-code page asks for.
            ActivityLauncher.TapShortcut(ActivityLauncher.Shortcuts.Single(s => s.ShortLabel == "Снять").Id);
            _app.WaitUntil(() => _app.Page is CCodePage, "the C-code page");
            var ccode = _app.ViewModel<CCodePageViewModel>();
            _app.Do(() => ccode.CCode = "123456");
            _app.Tap(ccode.OkCommand);

            _app.WaitUntil(() => SentCommands(_app).Contains("c202"), "the command on the server");
            _app.WaitUntil(() => _app.Toasts.Contains(Strings.CommandSentMessage), "the sent toast");
            // Exactly one command was sent: the shortcut sends nothing before the C-code is given.
            Assert.Equal(new[] { "c202" }, SentCommands(_app));
        }

        [Fact]
        public void QuickAccessAsksForGroupsFirstThenSendsTheCommandTheStateCallsFor()
        {
            var home = OpenHome(_app);
            var state = _app.ViewModel<StatePageViewModel>();

            // No group chosen yet: the app offers the command settings.
            _app.Answer(Strings.YesText);
            _app.Tap(state.RouteQuickAccessControlCommand);
            _app.WaitUntil(() => _app.Page is ControlCommandSettingsPage, "the command settings");
            Assert.Contains(_app.Lines, l => l.StartsWith("[alert] ") && l.Contains(Strings.QuickCommandsNotFound));
            var settings = _app.ViewModel<ControlCommandSettingsPageViewModel>();
            _app.WaitUntil(() => settings.GroupsCommand != null, "the command groups");
            _app.Do(() =>
            {
                // Marks two groups as quick access: engine and info.
                settings.GroupsCommand.Single(g => g.Key == "engine").IsQuickAccess = true;
                settings.GroupsCommand.Single(g => g.Key == "info").IsQuickAccess = true;
            });
            // Back closes the settings and returns to the State tab.
            _app.Do(() => _app.Activity.OnBackPressed());
            _app.WaitUntil(() => _app.Page is StateView, "the State tab");

            // The engine is off, so the engine group offers "Запустить двигатель".
            _app.Tap(state.RouteQuickAccessControlCommand);
            _app.WaitUntil(() => _app.Page is QuickAccessControlPage, "the quick-access commands");
            var quick = _app.ViewModel<QuickAccessControlPageViewModel>();
            _app.WaitUntil(() => quick.Commands.Count > 0, "the quick-access commands");
            // The engine group offers c101 because the engine is off, and the info group offers
            // c5, in that order.
            Assert.Equal(new[] { "c101", "c5" }, quick.Commands.Select(c => c.Id));
            // Taps the first command, c101; it goes out over the internet without a C-code page.
            _app.Tap(quick.ExecuteCommand, quick.Commands[0]);

            _app.WaitUntil(() => SentCommands(_app).Contains("c101"), "the command on the server");
            // After sending, the quick-access popup is closed and the State tab is current.
            Assert.IsType<StateView>(_app.Page);
            _app.WaitUntil(() => state.GuardState.Text == GuardState.AutoStart.Name, "the started engine");
            _app.WaitUntil(() => state.IsEnableAutostartTimer, "the engine's countdown");
            // A running autostart shows a countdown greater than zero.
            Assert.True(state.CountdownTimer > TimeSpan.Zero);

            // A long press on "Запросить баланс" (it has an SMS form): the SMS app opens with its text to the device.
            _app.Tap(state.RouteQuickAccessControlCommand);
            _app.WaitUntil(() => _app.Page is QuickAccessControlPage, "the quick-access commands");
            // Keeps the popup page, because the labels are searched in it while it stays open.
            var popup = _app.Page;
            _app.WaitUntil(() => EventsTests.Find<Label>(popup, l => l.Text == "Запросить баланс") != null, "the balance command");
            var balance = EventsTests.Find<Label>(popup, l => l.Text == "Запросить баланс");
            var composed = ComposedSms().Length;
            // The label's single effect is a PlatformEffect; a long click on its native control
            // acts like a finger's long press.
            _app.Do(() => ((PlatformEffect)balance.Effects.Single()).Control.PerformLongClick());
            _app.WaitUntil(() => ComposedSms().Length > composed, "the SMS composer");
            Assert.Equal("BALANCE", ComposedSms().Last().Body);
            Assert.DoesNotContain("c5", SentCommands(_app));
        }

        [Fact]
        public void CommandSettingsLimitTheGroupsToFiveAndThePressModeSwapsTapAndLongPress()
        {
            // Adds the groups "light" and "service", each with one command, so with the seed
            // groups there are six, as awaited below.
            var home = OpenHome(_app, server =>
            {
                var groups = (JsonArray)server.Map("commandGroups")["MagicSystems"];
                var commands = (JsonArray)server.Map("commands")["MagicSystems"];
                foreach (var key in new[] { "light", "service" })
                {
                    groups.Add(new JsonObject { ["key"] = key, ["title"] = key });
                    commands.Add(new JsonObject
                    {
                        ["id"] = "c-" + key, ["description"] = key, ["shortTitle"] = key, ["format"] = "",
                        ["provider"] = "MagicSystems", ["smsFormat"] = "", ["templateId"] = "3", ["call"] = "",
                        ["group"] = key, ["visible"] = true, ["order"] = 10
                    });
                }
            });

            _app.Route("teltavia://settings");
            var root = _app.ViewModel<SettingPageViewModel>();
            _app.WaitUntil(() => root.SettingsNodes?.Any(n => n is ControlCommandsNode) == true, "the settings");
            // Opens the command settings from the root settings node of that type.
            _app.Tap(root.GoToSettingsNodeCommand, root.SettingsNodes.Single(n => n is ControlCommandsNode));
            var settings = _app.ViewModel<ControlCommandSettingsPageViewModel>();
            _app.WaitUntil(() => settings.GroupsCommand?.Count == 6, "the six command groups");
            Assert.True(settings.IsProviderMagicSystems);

            foreach (var group in settings.GroupsCommand.Take(5))
                _app.Do(() => group.IsQuickAccess = true);
            // With five groups in quick access, the limit is reached and the sixth can no longer
            // be chosen.
            Assert.True(settings.GroupsCommand[5].IsDisabled);
            _app.Do(() => settings.GroupsCommand[0].IsQuickAccess = false);
            // Clearing one of the five lifts the limit, so no group stays disabled.
            Assert.DoesNotContain(settings.GroupsCommand, g => g.IsDisabled);

            // SMS by a tap, the internet by a long press.
            Assert.True(settings.IsLongSMSShortInternet);
            // Swaps the modes: a tap now composes an SMS, and a long press sends over the
            // internet.
            _app.Do(() => settings.IsLongSMSShortInternet = false);
            // Two presses of Back: from the command settings to the settings root, then back to
            // the home page.
            _app.Do(() => _app.Activity.OnBackPressed());
            _app.Do(() => _app.Activity.OnBackPressed());
            var control = OpenControlTab(_app, home);
            var composed = ComposedSms().Length;
            _app.Tap(control.ExecuteCommand, Command(control, "c5"));
            _app.WaitUntil(() => ComposedSms().Length > composed, "the SMS composer");
            // The tap composed an SMS, so the server has received nothing yet.
            Assert.Empty(SentCommands(_app));
            _app.Tap(control.ExecuteLongClickCommand, Command(control, "c5"));
            _app.WaitUntil(() => SentCommands(_app).Contains("c5"), "the command on the server");
            // The long press added no SMS, only the server command.
            Assert.Equal(composed + 1, ComposedSms().Length);
        }

        [Fact]
        public void OfflineCommandsGoBySmsAndOneWithoutAnSmsFormShowsTheWarning()
        {
            var control = OpenControlTab(_app, OpenHome(_app));
            var composed = ComposedSms().Length;
            try
            {
                // Without network access, commands must go by SMS.
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.None);

                _app.Tap(control.ExecuteCommand, Command(control, "c5"));
                // Offline, both the tap and the long press on c5 compose an SMS, whatever the
                // press mode.
                _app.Tap(control.ExecuteLongClickCommand, Command(control, "c5"));
                _app.WaitUntil(() => ComposedSms().Length == composed + 2, "two SMS composers");

                // c201 has no SMS form, so offline it cannot be sent and an alert explains why.
                _app.Tap(control.ExecuteCommand, Command(control, "c201"));
                Assert.Contains(_app.Lines, l => l.StartsWith("[alert] ") && l.Contains("Нет возможности выполнить команду без Интернет-соединения"));
            }
            finally
            {
                // The fixture is shared by the tests of the collection, so network access is
                // restored even when an assertion fails.
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.Internet);
            }
            // No command reached the server while offline.
            Assert.Empty(SentCommands(_app));
        }
    }
}
