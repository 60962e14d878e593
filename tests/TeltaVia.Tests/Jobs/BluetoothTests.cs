/*
 * Drives the app's Bluetooth link to a car unit end to end, using the shared app fixture and the
 * test-side Bluetooth plugin that the casts below expose. MakeStarline rewrites the seed so the
 * first car belongs to the provider the Bluetooth path expects, and it copies a command list onto
 * that provider. Each test first turns the Bluetooth setting on and goes back to the State tab,
 * because the connect button only appears after that. The first test connects to a unit it adds to
 * the adapter's paired list, feeds it notifications and checks which commands are written to the
 * unit and which reach the server. The second test checks the connect page's errors. Both tests
 * undo their changes to the shared Bluetooth state in finally blocks, so later tests in the
 * collection start clean.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Plugin.BLE;
using BluetoothState = Plugin.BLE.Abstractions.BluetoothState;
using LinkState = Plugin.BLE.Abstractions.DeviceState;
using Server;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Models.Settings.CustomNodes;
using TeltaVia.Resources;
using TeltaVia.Services.Bluetooth;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Settings;
using TeltaVia.ViewModels.State;
using TeltaVia.Views;
using TeltaVia.Views.Settings;
using TeltaVia.Views.State;
using Xunit;
using static TeltaVia.Tests.Jobs.StateControlTests;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// Bluetooth with the seed car made a Starline device: enable it in the settings, connect from the State tab to
    /// a paired stand-in unit, take its state packages, send commands over it, disconnect, read the log.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class BluetoothTests
    {
        /// <summary>
        /// Service that carries the state characteristic, which sends notifications, and the
        /// control characteristic, which takes command writes; the app has to find it on the unit
        /// to talk to it.
        /// </summary>
        private static readonly Guid AppStateService = Guid.Parse("0000D120-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// Published on the unit with no characteristics at all.
        /// </summary>
        private static readonly Guid ConnectionMarkerService = Guid.Parse("0000180F-0000-1000-8000-00805f9b34fb");
        private static readonly Guid DeviceInfoService = Guid.Parse("0000180A-0000-1000-8000-00805f9b34fb");

        private readonly AppFixture _app;
        /// <summary>
        /// Cast to the concrete plugin types so the tests can set the radio state and edit the
        /// paired-device list.
        /// </summary>
        private readonly BluetoothLE _bluetooth = (BluetoothLE)CrossBluetoothLE.Current;
        private readonly BleAdapter _adapter = (BleAdapter)CrossBluetoothLE.Current.Adapter;

        public BluetoothTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>The seed car d1 as a Starline unit, with the seed's commands and one with no Bluetooth form.</summary>
        private static void MakeStarline(ServerState server)
        {
            // The first device of the first object is the seed car d1 that the tests act on.
            var car = server.List("objects")[0]["devices"][0];
            car["provider"] = "Starline";
            car["serialNumber"] = "S96 000101";
            // DeepClone is needed because a System.Text.Json node can belong to only one parent,
            // so the same array can't also be stored under the new provider key.
            var commands = server.Map("commands")["MagicSystems"].DeepClone().AsArray();
            // This extra command has an empty format and smsFormat, which gives it no Bluetooth
            // form; the first test expects it to go through the server.
            commands.Add(JsonNode.Parse("{\"id\": \"c6\", \"description\": \"Сброс ошибок\", \"shortTitle\": \"Сброс\", \"format\": \"\", " +
                "\"smsFormat\": \"\", \"templateId\": \"6\", \"call\": \"\", \"group\": \"info\", \"visible\": true, \"order\": 8}"));
            // Each cloned command is re-tagged with the new provider, or it would still carry the
            // provider of the list it was copied from.
            foreach (var command in commands)
                command["provider"] = "Starline";
            server.Map("commands")["Starline"] = commands;
            server.Map("commandGroups")["Starline"] = server.Map("commandGroups")["MagicSystems"].DeepClone();
        }

        private BluetoothSettingsGroupPageViewModel OpenBluetoothSettings()
        {
            _app.Route("teltavia://settings");
            var root = _app.ViewModel<SettingPageViewModel>();
            // The settings nodes load after the route, so the test waits for the Bluetooth node
            // before it taps it.
            _app.WaitUntil(() => root.SettingsNodes?.Any(n => n is BluetoothSettingsNode) == true, "the Bluetooth node");
            _app.Tap(root.GoToSettingsNodeCommand, root.SettingsNodes.Single(n => n is BluetoothSettingsNode));
            return _app.ViewModel<BluetoothSettingsGroupPageViewModel>();
        }

        /// <summary>
        /// Each back press pops one page, so Back(2) leaves the Bluetooth group and then the
        /// settings root to return to the home page.
        /// </summary>
        private void Back(int times = 1)
        {
            for (var i = 0; i < times; i++)
                _app.Do(() => _app.Activity.OnBackPressed());
        }

        [Fact]
        public void ConnectTakeStatePackagesSendCommandsDisconnectAndReadTheLog()
        {
            var home = OpenHome(_app, MakeStarline);
            var state = _app.ViewModel<StatePageViewModel>();
            // The Bluetooth setting is still off here, so the State tab offers no connect button.
            Assert.False(state.CanTryToConnectBle);

            var settings = OpenBluetoothSettings();
            Assert.False(settings.IsBleEnabled);
            _app.Do(() => settings.IsBleEnabled = true);
            Back(2);
            // The connect button appears only once the State tab picks up the changed setting.
            _app.WaitUntil(() => state.CanTryToConnectBle, "the Bluetooth button");

            var stateCharacteristic = new BleCharacteristic(Guid.Parse("0000d501-0000-1000-8000-00805f9b34fb"));
            // Writes that start with 0xF0 get no reply; every other write is answered by echoing
            // its first byte, followed by two zero bytes.
            var controlCharacteristic = new BleCharacteristic(Guid.Parse("0000d502-0000-1000-8000-00805f9b34fb"))
            {
                // The unit answers each command with [command, 0 = done, event].
                Reply = written => written[0] == 0xF0 ? null : new byte[] { written[0], 0x00, 0x00 }
            };
            var unit = new BleDevice(AppSettings.StarLineModelS96BleName,
                new BleService(AppStateService, stateCharacteristic, controlCharacteristic),
                new BleService(ConnectionMarkerService),
                new BleService(DeviceInfoService,
                    new BleCharacteristic(Guid.Parse("00002A24-0000-1000-8000-00805f9b34fb"), Encoding.UTF8.GetBytes("S96")),
                    new BleCharacteristic(Guid.Parse("00002A25-0000-1000-8000-00805f9b34fb"), Encoding.UTF8.GetBytes("000101"))));
            // The unit is removed in the finally block so that other tests in the shared
            // collection never find it paired.
            _adapter.PairedDevices.Add(unit);
            try
            {
                _app.Tap(state.ConnectBleCommand);
                // The test waits for both the link and the return to the State tab, because the
                // connect page sits in between.
                _app.WaitUntil(() => state.HasBleConnection && _app.Page is StateView, "the Bluetooth link");
                Assert.Equal(LinkState.Connected, unit.State);
                Assert.Contains(_app.Lines, l => l == "[page] ConnectBlePage");
                // While the link is up, the home page subtitle reads "BLE".
                Assert.Equal("BLE", ((HomePageViewModel)home.BindingContext).Subtitle);

                // A state package (engine started by autostart, ignition on), a telemetry package, a position package.
                _app.Do(() => stateCharacteristic.Notify(new byte[] { 0x20, 0x00, 0x20, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00 }));
                Assert.Equal(GuardState.AutoStart.Name, state.GuardState.Text);
                _app.Do(() => stateCharacteristic.Notify(new byte[] { 0x21, 80, 20, 125, 4, 0, 0, 0, 0x10, 0x27, 0x00, 0x00 }));
                Assert.Equal("80°C", state.DeviceState.ParameterStates.Single(p => p.Key == "temperatureEngine").Value);
                _app.Do(() => stateCharacteristic.Notify(new byte[] { 0x23, 0x01, 0x02, 0x03 }));
                // A position package leaves the guard state set by the state package unchanged.
                Assert.Equal(GuardState.AutoStart.Name, state.GuardState.Text);

                // "Поставить в охрану" has a Bluetooth form: it goes to the unit, not to the server.
                var control = OpenControlTab(_app, home);
                _app.Tap(control.ExecuteCommand, Command(control, "c201"));
                _app.WaitUntil(() => _app.Toasts.Contains("Команда выполнена по BLE"), "the Bluetooth toast");
                // Exactly one byte is written per command, and it is the arm code.
                Assert.Equal((byte)CommandsEnum.USER_CMD_ARM, controlCharacteristic.Writes.Last().Single());
                Assert.Empty(SentCommands(_app));

                // "Сброс ошибок" has none: it goes over the internet.
                var writes = controlCharacteristic.Writes.Count;
                _app.Tap(control.ExecuteCommand, Command(control, "c6"));
                _app.WaitUntil(() => SentCommands(_app).Contains("c6"), "the command on the server");
                Assert.Equal(writes, controlCharacteristic.Writes.Count);
                Assert.Contains(Strings.CommandSentMessage, _app.Toasts);

                // From the State tab's quick access too: the engine runs, so the engine group offers "Заглушить двигатель".
                state = OpenStateTab(_app, home);
                _app.Answer(Strings.YesText);
                // No group is marked for quick access yet, so this first tap opens the
                // command-group settings instead of the quick list.
                _app.Tap(state.RouteQuickAccessControlCommand);
                _app.WaitUntil(() => _app.Page is ControlCommandSettingsPage, "the command settings");
                var groups = _app.ViewModel<ControlCommandSettingsPageViewModel>();
                _app.WaitUntil(() => groups.GroupsCommand != null, "the command groups");
                // Marking the engine group puts its commands in the quick list; with the engine
                // running that list offers c102, the stop command.
                _app.Do(() => groups.GroupsCommand.Single(g => g.Key == "engine").IsQuickAccess = true);
                Back();
                _app.Tap(state.RouteQuickAccessControlCommand);
                var quick = _app.ViewModel<QuickAccessControlPageViewModel>();
                _app.WaitUntil(() => quick.Commands.Count > 0, "the quick-access commands");
                _app.Tap(quick.ExecuteCommand, Assert.Single(quick.Commands, c => c.Id == "c102"));
                _app.WaitUntil(() => _app.Toasts.Count(t => t == "Команда выполнена по BLE") == 2, "the second Bluetooth toast");
                Assert.Equal((byte)CommandsEnum.USER_CMD_ENGINE_STOP, controlCharacteristic.Writes.Last().Single());
                // Only c6 has reached the server so far; both Bluetooth commands went to the unit
                // alone.
                Assert.Equal(new[] { "c6" }, SentCommands(_app));

                // Tapping connect while the link is up asks for confirmation; the queued answer is
                // the disconnect button.
                _app.Answer("Отключиться");
                _app.Tap(state.ConnectBleCommand);
                _app.WaitUntil(() => !state.HasBleConnection, "the link to drop");
                Assert.Equal(LinkState.Disconnected, unit.State);
                // With the link gone the home page subtitle is cleared.
                Assert.Null(((HomePageViewModel)home.BindingContext).Subtitle);
            }
            finally
            {
                _adapter.PairedDevices.Remove(unit);
            }

            // Not MagicSystems: a tap prefers SMS whatever the press-mode setting says.
            var composed = ComposedSms().Length;
            var tab = OpenControlTab(_app, home, false);
            // A plain tap opens the SMS composer and does not send to the server, whatever the
            // press-mode setting says.
            _app.Tap(tab.ExecuteCommand, Command(tab, "c5"));
            _app.WaitUntil(() => ComposedSms().Length > composed, "the SMS composer");
            Assert.DoesNotContain("c5", SentCommands(_app));
            _app.Tap(tab.ExecuteLongClickCommand, Command(tab, "c5"));
            _app.WaitUntil(() => SentCommands(_app).Contains("c5"), "the command on the server");
            // The long press goes to the server and adds no further SMS, so the count has grown by
            // exactly one since the first tap.
            Assert.Equal(composed + 1, ComposedSms().Length);

            // The session log outlives the link. It must hold the serial match, the finished
            // initialisation, the received state, the successful arm command and the disconnect
            // from the named unit.
            var log = OpenBluetoothSettings().StarlineBleSessionLog;
            Assert.Contains("Серийный номер устройства совпадает", log);
            Assert.Contains("Инициализация связи с устройством завершена", log);
            Assert.Contains("Получено состояние по BLE", log);
            Assert.Contains("Команда USER_CMD_ARM успешно выполнена", log);
            Assert.Contains("Разрываю связь с текущим устройством " + AppSettings.StarLineModelS96BleName, log);
        }

        [Fact]
        public void ConnectPageShowsWhyItCannotConnect()
        {
            OpenHome(_app, MakeStarline);
            var settings = OpenBluetoothSettings();
            _app.Do(() => settings.IsBleEnabled = true);
            Back(2);
            var state = _app.ViewModel<StatePageViewModel>();
            _app.WaitUntil(() => state.CanTryToConnectBle, "the Bluetooth button");

            try
            {
                // With the phone's Bluetooth off, the connect tap still opens the connect page,
                // which shows the error right away.
                _app.Do(() => _bluetooth.State = BluetoothState.Off);
                _app.Tap(state.ConnectBleCommand);
                _app.WaitUntil(() => _app.Page is ConnectBlePage, "the connect page");
                var connect = _app.ViewModel<ConnectBlePageViewModel>();
                Assert.True(connect.HasErrors);
                Assert.Equal("Bluetooth не включен в настройках телефона", connect.ErrorMessage);

                // Bluetooth on, but no unit paired: "Повторить" waits out its 10 s and says why.
                _app.Do(() => _bluetooth.State = BluetoothState.On);
                // Retrying with the radio on but nothing paired ends in the registration error,
                // and the page is no longer connecting.
                _app.Tap(connect.ConnectBleCommand);
                _app.WaitUntil(() => connect.HasErrors, "the error");
                Assert.Equal("Необходима регистрация устройства. Обратитесь в службу поддержки", connect.ErrorMessage);
                Assert.False(connect.IsConnecting);

                _app.Tap(connect.CancelCommand);
                _app.WaitUntil(() => _app.Page is StateView, "the State tab");
                Assert.False(state.HasBleConnection);
            }
            finally
            {
                // Turns the radio back on even if an assertion failed, because the Bluetooth state
                // is shared by all tests in the collection.
                _app.Do(() => _bluetooth.State = BluetoothState.On);
            }
        }
    }
}
