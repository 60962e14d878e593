using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using AiForms.Renderers;
using Android.App;
using Server;
using TeltaVia.Models.Settings;
using TeltaVia.Droid.Widget;
using TeltaVia.Resources;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Settings;
using Xamarin.Essentials;
using Xunit;
using static TeltaVia.Tests.Jobs.EventsTests;
using static TeltaVia.Tests.Jobs.SettingsSteps;
using EntryCell = AiForms.Renderers.EntryCell;
using Slider = Xamarin.Forms.Slider;
using Switch = Xamarin.Forms.Switch;
using ViewCell = Xamarin.Forms.ViewCell;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// Device settings from the main menu: the server's settings tree with its cells and timers, push, widget and
    /// launcher shortcut settings.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SettingsTests
    {
        private readonly AppFixture _app;
        /// <summary>
        /// xUnit builds a new instance for each test, so this marks where the shared request log
        /// stood when the test began. `Shortcuts` skips everything before it, so launcher calls
        /// made by earlier tests are not counted.
        /// </summary>
        private readonly int _requestsAtStart = StandIn.Requests.Count;

        public SettingsTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void ChangedCellsOfEachKindAreSavedOnTheServer()
        {
            _app.SignIn();
            _app.OpenSettings();
            _app.OpenCell("Охрана");

            // Cells are looked up by their title in this list. Another list is taken after leaving
            // and reopening a category, because the new page has new cells.
            var cells = Cells(_app.Page);
            // Set by the server as read-only: it can't be changed.
            Assert.Throws<System.InvalidOperationException>(() => _app.Set(Content<Switch>(cells, "Сервисный режим"), s => s.IsToggled = true));
            _app.Set(Content<Switch>(cells, "Автопостановка в охрану"), s => s.IsToggled = false);
            _app.Set(Content<Slider>(cells, "Чувствительность датчика удара"), s => s.Value = 8);
            _app.Set(Cell<EntryCell>(cells, "Телефон владельца"), c => c.ValueText = "+79995554433");
            _app.Set(Cell<EntryCell>(cells, "Подпись в SMS"), c => c.ValueText = "Моя Веста");
            // One save covers every change made above. The checks that follow read the server's
            // copy, not the screen.
            Save();
            Assert.Equal("false", Value("guard_auto"));
            Assert.Equal("8", Value("shock_sens"));
            Assert.Equal("+79995554433", Value("owner_phone"));
            Assert.Equal("Моя Веста", Value("sms_sign"));
            // The delay was not touched, so the server still holds its seed value even though its
            // switch was turned off.
            Assert.Equal("60", Value("guard_auto_delay"));
            Assert.Equal("false", Value("service_mode"));

            // Back returns to the settings list before the next category is opened from it.
            _app.Do(() => _app.Activity.OnBackPressed());
            _app.OpenCell("Автозапуск");
            cells = Cells(_app.Page);
            _app.Set(Content<Switch>(cells, "Работа двигателя 20 минут"), s => s.IsToggled = true);
            _app.Set(Content<Slider>(cells, "Время работы подогревателя"), s => s.Value = 30);
            _app.Set(Cell<PickerCell>(cells, "Режим автозапуска"),
                list => list.SelectedValue(((IEnumerable<SettingsListItem>)list.ItemsSource).Single(i => i.Name == "По температуре")));
            Save();
            Assert.Equal("true", Value("az_time"));
            Assert.Equal("30", Value("heater_time"));
            Assert.Equal("1", Value("az_mode"));
            // No toast since sign-in means that neither save raised an error.
            Assert.Empty(_app.ToastsSinceSignIn());
        }

        [Fact]
        public void PhoneInAnotherFormatIsLeftOutOfTheSaveWithItsHint()
        {
            _app.SignIn();
            _app.OpenSettings();
            // No widget placed, no Bluetooth for a MagicSystems car: the server's categories among the app's own pages.
            Assert.Equal(new[] { Strings.AuthorizedText, "Охрана", "Автозапуск", Strings.ControlCommandText, Strings.PushSettingsText, Strings.AppActionsPageTitle },
                Cells(_app.Page).OfType<CommandCell>().Where(c => c.Title != Strings.AddTimerText).Select(c => c.Title));
            _app.OpenCell("Охрана");
            // The category page has a single toolbar item, and it is the save command.
            var save = _app.Page.ToolbarItems.Single().Command;
            Assert.False(save.CanExecute(null));   // nothing changed yet

            var cells = Cells(_app.Page);
            var delay = Content<Slider>(cells, "Задержка автопостановки");
            var phone = Cell<EntryCell>(cells, "Телефон владельца");
            Assert.True(delay.IsEnabled);
            _app.Set(Content<Switch>(cells, "Автопостановка в охрану"), s => s.IsToggled = false);
            _app.Set(phone, c => c.ValueText = "89995554433");
            // Turning the switch off disables the slider that depends on it.
            Assert.False(delay.IsEnabled);   // the delay depends on the switch
            // The phone in the 8… format is not accepted. The cell shows the expected format as
            // its hint instead of raising an error.
            Assert.Equal("Введите номер телефона в формате +71234567890", phone.HintText);

            Save();
            Assert.Equal("false", Value("guard_auto"));
            // The rejected phone is left out of the save, so the server keeps its earlier number
            // while the switch change still goes through.
            Assert.Equal("+79990001122", Value("owner_phone"));
        }

        [Fact]
        public void AutostartTimerAddedAndSeedTimerDeletedAreSavedInServerTime()
        {
            _app.SignIn();
            _app.OpenSettings();
            _app.OpenCell("Автозапуск");
            var settings = _app.Page;
            // The timer's title is in the user's time: the server's 07:30 plus three hours is
            // 10:30.
            var seedTimer = Cell<CommandCell>(Cells(settings), "10:30");   // 07:30 on the server, the user at GMT+3
            Assert.Equal("Ежедневно", seedTimer.Description);

            _app.Do(() => Cell<CommandCell>(Cells(settings), Strings.AddTimerText).SendTapped());
            var timer = _app.ViewModel<SettingsTimerViewModel>();
            var cells = Cells(_app.Page);
            _app.Set(Cell<TimePickerCell>(cells, "Время"), c => c.Time = new System.TimeSpan(1, 15, 0));
            _app.Set(Cell<PickerCell>(cells, "Повторять"), c => c.SelectedValue(timer.SettingsTimerPeriodList.Single(p => p.Name == "Еженедельно")));
            _app.Set(Cell<PickerCell>(cells, "День недели"), c => c.SelectedValue(timer.SettingsTimerDayOfWeekList.Single(d => d.Name == "Среда")));
            _app.Tap(timer.OkCommand);
            Assert.Same(settings, _app.Page);
            // The new timer's cell is titled with its local time, and its description joins the
            // period and the weekday.
            Assert.Equal("Еженедельно, Среда", Cell<CommandCell>(Cells(settings), "01:15").Description);

            // Tapping the seed timer opens it for editing. The OK answer is queued first, for the
            // confirmation that deleting it asks for.
            _app.Do(() => seedTimer.SendTapped());
            _app.Answer(Strings.OkText);
            _app.Tap(_app.ViewModel<SettingsTimerViewModel>().DeleteCommand);
            Assert.DoesNotContain(Cells(settings).OfType<CommandCell>(), c => c.Title == "10:30");

            Save();
            // Only one timer is left for device d1 after the save: the deleted seed timer is gone
            // and the new one was added.
            var saved = _app.Server.State().Data["timers"]["d1"].AsArray().Single();
            // 01:15 on Wednesday at GMT+3 is 22:15 on Tuesday on the server.
            Assert.Equal(22, (int)saved["hours"]);
            Assert.Equal(15, (int)saved["minutes"]);
            // In `System.DayOfWeek` numbering, 1 is Tuesday. That matches the day shifted back
            // across midnight.
            Assert.Equal(1, (int)saved["dayOfWeek"]);
            Assert.Equal("EveryWeek", (string)saved["period"]);
            Assert.Equal("Time", (string)saved["type"]);
        }

        [Fact]
        public void TimersOfASaveThatFailedOfflineStayAsShownAndAPullOnceOnlineReloadsThem()
        {
            _app.SignIn();
            _app.OpenSettings();
            _app.OpenCell("Автозапуск");
            var settings = _app.ViewModel<SettingPageViewModel>();
            _app.Do(() => Cell<CommandCell>(Cells(_app.Page), Strings.AddTimerText).SendTapped());
            _app.Set(Cell<TimePickerCell>(Cells(_app.Page), "Время"), c => c.Time = new System.TimeSpan(1, 15, 0));
            _app.Tap(_app.ViewModel<SettingsTimerViewModel>().OkCommand);
            try
            {
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.None);
                Save();
            }
            finally
            {
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.Internet);
            }

            // The failed save raises exactly one toast, the no-internet message.
            Assert.Equal(new[] { "Нет доступа в Интернет." }, _app.ToastsSinceSignIn());
            // After the failed save the page still lists the unsaved 01:15 timer next to the seed
            // timer.
            Assert.Equal(new[] { "10:30", "01:15" }, settings.SettingsTimers.Select(t => t.TimeText));
            _app.Pull();
            _app.WaitSettingsLoaded();
            // A pull with the network back reloads from the server, which never received the new
            // timer, so only the seed timer is left.
            Assert.Equal(new[] { "10:30" }, settings.SettingsTimers.Select(t => t.TimeText));
        }

        // The slider shows the stored value inverted within its range and times the factor; the switch it depends on
        // sends its off value.
        [Fact]
        public void RangeWithAnOffValueAFactorAndInversionShowsAndSavesTheStoredValue()
        {
            _app.SignIn();
            // The template is changed in the server's state before the settings are opened. The
            // app therefore loads the condition, off value, factor and inversion with it.
            var heater = _app.Server.State().Data["settingsTemplates"][0]["parameters"].AsArray()
                .Single(p => (string)p["code"] == "heater_time");
            heater["condition"] = new JsonObject { ["code"] = "az_time", ["value"] = "false" };
            heater["disabledValue"] = 0;
            heater["valueFactor"] = 2;
            heater["valueInverse"] = true;
            _app.OpenSettings();
            _app.OpenCell("Автозапуск");
            var cells = Cells(_app.Page);
            var heaterTime = Content<Slider>(cells, "Время работы подогревателя");
            // Inverting within 10..60 gives 10 + 60 − 20 = 50, and the factor doubles it: the
            // slider shows 100.
            Assert.Equal(100, heaterTime.Value);   // 20 in 10..60 is 50 inverted
            // Showing the converted value does not count as a change, so save stays disabled.
            Assert.False(_app.Page.ToolbarItems.Single().Command.CanExecute(null));

            _app.Set(heaterTime, s => s.Value = 60);
            Save();
            // Reversing the steps for slider 60: 60 / 2 = 30, then 10 + 60 − 30 = 40, which is
            // what is stored.
            Assert.Equal("40", Value("heater_time"));
            _app.Set(Content<Switch>(Cells(_app.Page), "Работа двигателя 20 минут"), s => s.IsToggled = true);
            Save();
            // Turning az_time on breaks the condition, so the slider is disabled and its off value
            // 0 is saved instead of its range value.
            Assert.Equal("0", Value("heater_time"));
            Assert.True(Content<Switch>(Cells(_app.Page), "Работа двигателя 20 минут").IsToggled);
            Assert.False(Content<Slider>(Cells(_app.Page), "Время работы подогревателя").IsEnabled);
        }

        [Fact]
        public void PushSwitchesComeFromTheServerAndGoBackOnLeaving()
        {
            _app.SignIn();
            _app.OpenSettings();
            _app.OpenCell(Strings.PushSettingsText);
            // Only the switch cells are taken, in their shown order, so the indexes below match
            // the titles checked on the next line.
            var cells = Cells(_app.Page).OfType<SwitchCell>().ToList();
            Assert.Equal(new[] { "Тревоги", "Постановка и снятие с охраны", "Запуск и остановка двигателя" }, cells.Select(c => c.Title));
            Assert.Equal(new[] { true, true, false }, cells.Select(c => c.On));

            _app.Set(cells[0], c => c.On = false);
            _app.Set(cells[2], c => c.On = true);
            // Push settings have no save button. Leaving the page with back sends them.
            _app.Do(() => _app.Activity.OnBackPressed());

            Assert.IsType<SettingPage>(_app.Page);
            // The server's push settings for device d1 are keyed by templateId, so a switch that
            // was left alone (guard) is checked as well.
            var saved = _app.Server.State().List("pushSettings").Where(p => (string)p["deviceId"] == "d1")
                .ToDictionary(p => (string)p["templateId"], p => (bool)p["value"]);
            Assert.Equal(new Dictionary<string, bool> { ["alarm"] = false, ["guard"] = true, ["engine"] = true }, saved);
            Assert.Empty(_app.ToastsSinceSignIn());
        }

        [Fact]
        public void WidgetThemeOpacityAndParametersAreSetOnAFirstVisit()
        {
            _app.SignIn();
            // Placing a widget makes the widget settings cell appear. The `finally` block removes
            // it again, so later tests see no widget.
            var widget = ActivityLauncher.AddWidget<Widget>();
            try
            {
                _app.OpenSettings();
                _app.OpenCell(Strings.WidgetSettingsText);
                var settings = _app.ViewModel<WidgetSettingsGroupPageViewModel>();
                Assert.Equal(settings.WidgetThemeLight, settings.WidgetTheme);   // none stored: the widget's own default
                var cells = Cells(_app.Page);
                var parameters = cells.OfType<SwitchCell>().ToList();
                // With five parameters on, the remaining switches are disabled, so no more than
                // five can be chosen.
                Assert.Equal(5, parameters.Count(c => c.On));   // none chosen: the first five
                Assert.True(parameters.Where(c => !c.On).All(c => !c.IsEnabled));

                _app.Do(() => Cell<RadioCell>(cells, "Темный фон").SendTapped());
                _app.Set(Find<Slider>(cells.OfType<ViewCell>().Single().View), s => s.Value = 100);
                // Turning one off drops the count below five, which enables every switch. Turning
                // on the seventh then brings the count back to five.
                _app.Set(parameters[0], c => c.On = false);
                Assert.True(parameters.All(c => c.IsEnabled));
                _app.Set(parameters[6], c => c.On = true);
                // Leaving the page stores the choices and redraws the widget.
                _app.Do(() => _app.Activity.OnBackPressed());

                Assert.Empty(_app.ToastsSinceSignIn());
                // The redraw happens asynchronously, so the test waits until the widget shows the
                // dark layout and the alpha it expects for opacity 100.
                _app.WaitUntil(() => ActivityLauncher.WidgetViews(widget)?.LayoutId == TeltaVia.Droid.Resource.Layout.WidgetDark
                                     && ActivityLauncher.WidgetViews(widget).GetInt(TeltaVia.Droid.Resource.Id.background, "setAlpha") == 155,
                    "the dark widget, its background at opacity 100");
                var chosen = parameters.Select(c => c.On).ToList();
                // The switch states are captured before reopening, so the next visit can be
                // compared against them item by item.
                _app.OpenCell(Strings.WidgetSettingsText);   // the next visit shows what was chosen
                Assert.Equal(settings.WidgetThemeDark, _app.ViewModel<WidgetSettingsGroupPageViewModel>().WidgetTheme);
                Assert.Equal(chosen, Cells(_app.Page).OfType<SwitchCell>().Select(c => c.On));
            }
            finally
            {
                ActivityLauncher.DeleteWidget(widget);
            }
        }

        [Fact]
        public void ChosenCommandsBecomeLauncherShortcutsUpToFour()
        {
            _app.SignIn();
            _app.OpenSettings();
            _app.OpenCell(Strings.AppActionsPageTitle);
            _app.WaitUntil(() => !_app.ViewModel<AppActionsSettingsPageViewModel>().IsRefreshViewLoading, "the commands");
            var commands = Cells(_app.Page).OfType<SwitchCell>().ToList();
            // More than four commands are needed, so that the limit can be seen disabling the
            // rest.
            Assert.True(commands.Count > 4);
            Assert.DoesNotContain(commands, c => c.On);

            foreach (var command in commands.Take(4))
                _app.Set(command, c => c.On = true);

            Assert.True(commands.Skip(4).All(c => !c.IsEnabled));   // no more than four
            // Shortcuts reach the launcher asynchronously through `AppActions.SetAsync`, so the
            // test waits for the request that carries four of them.
            _app.WaitUntil(() => Shortcuts().Count == 4, "four shortcuts");
            // The shortcuts keep the order of the switches that were turned on.
            Assert.Equal(commands.Take(4).Select(c => c.Title), Shortcuts().Select(a => a.Title));

            _app.Set(commands[1], c => c.On = false);
            // Dropping below four enables every switch again.
            Assert.True(commands.All(c => c.IsEnabled));
            _app.WaitUntil(() => Shortcuts().Count == 3, "three shortcuts");
            Assert.DoesNotContain(commands[1].Title, Shortcuts().Select(a => a.Title));
            Assert.Empty(_app.ToastsSinceSignIn());
        }

        // The shortcuts the app set last in this test.
        private List<AppAction> Shortcuts()
        {
            // Each `SetAsync` call carries the whole list, so the last one since the test began is
            // the current set. Before any call the result is an empty list.
            return (List<AppAction>)StandIn.Requests.Skip(_requestsAtStart).LastOrDefault(r => r.Api == "AppActions.SetAsync")?.Argument
                   ?? new List<AppAction>();
        }

        // The toolbar's save, confirmed.
        private void Save()
        {
            // The OK answer is queued before the tap, because the tap raises the confirmation
            // dialog that it answers.
            _app.Answer(Strings.OkText);
            _app.Tap(_app.Page.ToolbarItems.Single().Command);
            // The save reloads the settings, and waiting for that reload lets the checks that
            // follow read the saved state.
            _app.WaitSettingsLoaded();
        }

        private string Value(string code)
        {
            // `Single` throws if device d1 has no setting with this code, or has more than one.
            return (string)_app.Server.State().Data["settings"]["d1"].AsArray().Single(s => (string)s["code"] == code)["value"];
        }
    }
}
