using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using AiForms.Renderers;
using TeltaVia.Models.Settings;
using TeltaVia.Resources;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Settings;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.Settings;
using Server;
using Xamarin.Forms;
using EntryCell = AiForms.Renderers.EntryCell;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    using static SettingsSteps;

    /// <summary>
    /// Device settings from the main menu: the server's settings tree with its cells and timers.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SettingsTests
    {
        private readonly AppFixture _app;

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

            var cells = Cells(_app.Page);
            _app.Do(() =>
            {
                Content<Switch>(cells, "Автопостановка в охрану").IsToggled = false;
                Content<Slider>(cells, "Чувствительность датчика удара").Value = 8;
                Cell<EntryCell>(cells, "Телефон владельца").ValueText = "+79995554433";
                Cell<EntryCell>(cells, "Подпись в SMS").ValueText = "Моя Веста";
            });
            Save();
            Assert.Equal("false", Value("guard_auto"));
            Assert.Equal("8", Value("shock_sens"));
            Assert.Equal("+79995554433", Value("owner_phone"));
            Assert.Equal("Моя Веста", Value("sms_sign"));
            Assert.Equal("60", Value("guard_auto_delay"));

            _app.Do(() => _app.Activity.OnBackPressed());
            _app.OpenCell("Автозапуск");
            var list = Cell<PickerCell>(Cells(_app.Page), "Режим автозапуска");
            _app.Do(() => list.SelectedValue(((IEnumerable<SettingsListItem>)list.ItemsSource).Single(i => i.Name == "По температуре")));
            Save();
            Assert.Equal("1", Value("az_mode"));
            Assert.Empty(_app.Toasts);
        }

        [Fact]
        public void AutostartTimerAddedAndSeedTimerDeletedAreSavedInServerTime()
        {
            _app.SignIn();
            _app.OpenSettings();
            _app.OpenCell("Автозапуск");
            var settings = _app.Page;
            var seedTimer = Cell<CommandCell>(Cells(settings), "10:30");   // 07:30 on the server, the user at GMT+3
            Assert.Equal("Ежедневно", seedTimer.Description);

            _app.Do(() => Cell<CommandCell>(Cells(settings), Strings.AddTimerText).SendTapped());
            var timer = _app.ViewModel<SettingsTimerViewModel>();
            var cells = Cells(_app.Page);
            _app.Do(() =>
            {
                Cell<TimePickerCell>(cells, "Время").Time = new System.TimeSpan(1, 15, 0);
                var period = Cell<PickerCell>(cells, "Повторять");
                period.SelectedValue(timer.SettingsTimerPeriodList.Single(p => p.Name == "Еженедельно"));
            });
            var day = Cell<PickerCell>(cells, "День недели");
            Assert.True(day.IsEnabled);
            _app.Do(() => day.SelectedValue(timer.SettingsTimerDayOfWeekList.Single(d => d.Name == "Среда")));
            _app.Tap(timer.OkCommand);
            Assert.Same(settings, _app.Page);
            Assert.Equal("Еженедельно, Среда", Cell<CommandCell>(Cells(settings), "01:15").Description);

            _app.Do(() => seedTimer.SendTapped());
            _app.Answer(Strings.OkText);
            _app.Tap(_app.ViewModel<SettingsTimerViewModel>().DeleteCommand);
            Assert.DoesNotContain(Cells(settings).OfType<CommandCell>(), c => c.Title == "10:30");

            Save();
            var saved = _app.Server.State().Data["timers"]["d1"].AsArray().Single();
            // 01:15 on Wednesday at GMT+3 is 22:15 on Tuesday on the server.
            Assert.Equal(22, (int)saved["hours"]);
            Assert.Equal(15, (int)saved["minutes"]);
            Assert.Equal(1, (int)saved["dayOfWeek"]);
            Assert.Equal("EveryWeek", (string)saved["period"]);
            Assert.Equal("Time", (string)saved["type"]);
        }

        // The toolbar's save, confirmed.
        private void Save()
        {
            _app.Answer(Strings.OkText);
            _app.Tap(_app.Page.ToolbarItems.Single().Command);
            _app.WaitSettingsLoaded();
        }

        private string Value(string code)
        {
            return (string)_app.Server.State().Data["settings"]["d1"].AsArray().Single(s => (string)s["code"] == code)["value"];
        }
    }
}
