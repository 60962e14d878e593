/*
 * Walks the reports screens from the flyout menu after SignIn and checks the statistics rows, the
 * date-range popup and the charts against the seed trips and readings. Private helpers pick dates
 * in the popup's date cells, tap a titled cell in a settings list, pick a day in the platform date
 * dialog, and lay a page out to learn whether a canvas painted a matching pixel. Toasts counts
 * only those raised since the sign-in, so toasts from earlier tests do not count.
 */
using System;
using System.Linq;
using AiForms.Renderers;
using Android.App;
using Android.Content;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Resources;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.State;
using TeltaVia.ViewModels.Stats;
using TeltaVia.Views;
using TeltaVia.Views.Common.Effects;
using TeltaVia.Views.State;
using TeltaVia.Views.Stats;
using Xamarin.Forms;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// Menu "Отчёты" (J38, J39): mileage and speed statistics for a period (the date-range popup, a row expanded
    /// into its days, the charts page), and one device parameter charted over a day, from the reports menu and
    /// from a parameter on the State tab. The seed car d1 drove once yesterday (9.8 km) and twice today (7.4 and
    /// 12.1 km); its voltage and fuel readings are dated today (UTC; the seed user is at UTC+3).
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StatsTests
    {
        /// <summary>
        /// Read once, when the type is first initialized; every expected date in these tests is
        /// built from it.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        private readonly AppFixture _app;

        public StatsTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void StatisticsForAPeriodExpandARowAndChartIt()
        {
            var stats = OpenStatistics();
            // The default period ends yesterday and starts on the first of yesterday's month.
            Assert.Equal(Today.AddDays(-1), stats.To);
            Assert.Equal(new DateTime(stats.To.Year, stats.To.Month, 1), stats.From);
            var yesterday = Assert.Single(stats.StatsItems);
            Assert.Equal((Today.AddDays(-1), Today.AddDays(-1), 9.8m), (yesterday.From, yesterday.To, yesterday.Distance));

            // Forty days back always spans more than one month.
            var range = PickRange(stats, Today.AddDays(-40), Today);
            _app.Tap(range.ContinueCommand);
            Assert.IsType<StatsSummaryPage>(_app.Page);
            Assert.Equal((Today.AddDays(-40), Today), (stats.From, stats.To));
            // Over more than a month: a row per month with trips, newest first; the last holds yesterday.
            var yesterdays = Today.AddDays(-1);
            // When yesterday is in the current month, one row covers both days: 9.8 + 7.4 + 12.1 =
            // 29.3 km up to today. Otherwise that row ends yesterday with 9.8 km, and today's
            // trips fall in a second row.
            var sameMonth = yesterdays.Month == Today.Month;
            Assert.Equal(sameMonth ? 1 : 2, stats.StatsItems.Count);
            var month = stats.StatsItems.Last();
            Assert.Equal((new DateTime(yesterdays.Year, yesterdays.Month, 1), sameMonth ? Today : yesterdays), (month.From, month.To));
            Assert.Equal(sameMonth ? 29.3m : 9.8m, month.Distance);

            // Expanding a month row inserts one child row per day with trips, newest first.
            _app.Tap(stats.LoadDetailsCommand, month);
            Assert.True(month.IsExpanded);
            Assert.Equal("Свернуть", month.ExpandDirectionText);
            Assert.Equal(sameMonth ? new[] { Today, yesterdays } : new[] { yesterdays }, month.Childs.Select(d => d.From));
            // The child rows follow their month row directly in the flat list.
            Assert.Equal(month.Childs, stats.StatsItems.SkipWhile(r => r != month).Skip(1));
            var day = stats.StatsItems.Last();
            // A day row has Level 1; yesterday's single trip gives 9.8 km at a top speed of 54.
            Assert.Equal((1, yesterdays, yesterdays, 9.8m, 54m), (day.Level, day.From, day.To, day.Distance, day.MaxSpeed));

            _app.Tap(stats.ShowStatsChartCommand, month);
            var charts = Assert.IsType<StatsChartsPage>(_app.Page);
            var chartsOfMonth = (StatsChartsPageViewModel)charts.BindingContext;
            Assert.Equal((month.From, month.To), (chartsOfMonth.From, chartsOfMonth.To));
            // Oldest first, one bar per day.
            Assert.Equal(Enumerable.Reverse(month.Childs).Select(d => d.From.ToString("dd.MM")), chartsOfMonth.DistanceChart.Select(e => e.Label));
            // Values of the oldest bar: yesterday's 9.8 km and its 25 minutes of driving.
            Assert.Equal(("9.8", "0 ч 25 мин"), (chartsOfMonth.DistanceChart[0].ValueLabel, chartsOfMonth.TravelTimeChart[0].ValueLabel));
            // The distance canvas painted at least one pixel that is not fully transparent.
            Assert.True(Paints(charts, (SKCanvasView)charts.FindByName("DistanceView"), p => p.Alpha > 0));

            _app.Do(() => _app.Activity.OnBackPressed());
            // The root chart has a bar for every current row, including the expanded days, oldest
            // first.
            _app.Tap(stats.ShowRootStatsChartCommand);
            var chartsOfRows = (StatsChartsPageViewModel)Assert.IsType<StatsChartsPage>(_app.Page).BindingContext;
            Assert.Equal(stats.StatsItems.Reverse().Select(r => r.Distance.ToString("0.##")), chartsOfRows.DistanceChart.Select(e => e.ValueLabel));
            // A row that spans several days is labelled with its from and to dates as "dd.MM -
            // dd.MM".
            Assert.Contains($"{month.From:dd.MM} - {month.To:dd.MM}", chartsOfRows.DistanceChart.Select(e => e.Label));
            Assert.Empty(Toasts);
        }

        [Fact]
        public void ExpandedRowCollapsesAndADayHasNoDetails()
        {
            var stats = OpenStatistics();
            _app.Tap(PickRange(stats, Today.AddDays(-40), Today).ContinueCommand);
            var month = stats.StatsItems.Last();
            _app.Tap(stats.LoadDetailsCommand, month);
            var rows = stats.StatsItems.Count;

            // The last row is a day row, and a tap on it changes nothing.
            _app.Tap(stats.LoadDetailsCommand, stats.StatsItems.Last());
            Assert.Equal(rows, stats.StatsItems.Count);
            _app.Tap(stats.LoadDetailsCommand, month);
            Assert.False(month.IsExpanded);
            // Collapsing removes exactly the month's child rows, so only top-level rows remain.
            Assert.Equal(rows - month.Childs.Length, stats.StatsItems.Count);
            Assert.DoesNotContain(stats.StatsItems, r => r.Level > 0);
        }

        [Fact]
        public void RangeOverAYearIsRefusedAndCancelKeepsThePeriod()
        {
            var stats = OpenStatistics();
            var (from, to) = (stats.From, stats.To);

            // 366 days is one over the limit.
            var range = PickRange(stats, Today.AddDays(-366), Today);
            _app.Tap(range.ContinueCommand);
            Assert.Equal(new[] { "Нельзя выбрать диапазон больше чем 365 дней" }, Toasts);
            // The refusal keeps the popup open.
            Assert.IsType<DateRangeSelectionPage>(_app.Page);

            // A start after the end moves the end with it.
            var cells = DateCells();
            // Sets the start three days after today, past the current end.
            _app.Do(() => cells[0].Date = Today.AddDays(3));
            Assert.Equal(Today.AddDays(3), cells[1].Date);

            _app.Tap(range.CloseCommand);
            Assert.IsType<StatsSummaryPage>(_app.Page);
            // Closing without continuing keeps the period that was shown before.
            Assert.Equal((from, to), (stats.From, stats.To));

            // Exactly 365 days is accepted.
            _app.Tap(PickRange(stats, Today.AddDays(-365), Today).ContinueCommand);
            Assert.IsType<StatsSummaryPage>(_app.Page);
            Assert.Equal(Today.AddDays(-365), stats.From);
            // Only the earlier refusal raised a toast.
            Assert.Single(Toasts);
        }

        [Fact]
        public void ParameterChartFromTheReportsMenu()
        {
            OpenReports();
            TapCell("Графики");
            Assert.IsType<StatsParameterMenuPage>(_app.Page);
            var menu = _app.ViewModel<StatsParameterMenuPageViewModel>();
            Assert.Equal(new[] { "Уровень топлива", "Напряжение аккумулятора", "Напряжение резервного питания", "Температура двигателя" },
                menu.Parameters.Select(p => p.Description));

            TapCell("Напряжение аккумулятора");
            var page = Assert.IsType<StatsParameterPage>(_app.Page);
            var chart = _app.ViewModel<StatsParameterPageViewModel>();
            Assert.Equal("Напряжение аккумулятора", chart.InternalTitle);
            // The chart opens on yesterday, which has no readings, because all seed readings are
            // dated today.
            Assert.Equal(Today.AddDays(-1), chart.OccurredAt);
            Assert.False(chart.HasData);

            PickDay(chart, Today);
            Assert.True(chart.HasData);
            // The readings of the user's day (UTC+3), in its clock time.
            Assert.Equal(new[] { 3, 9, 11, 15, 21 }, chart.StatsParameterItems.Select(i => i.Time.Hour));
            Assert.All(chart.StatsParameterItems, i => Assert.Equal(Today, i.Time.Date));
            Assert.Equal(new[] { 12.6f, 12.5f, 14.1f, 12.7f, 14.0f }, chart.StatsParameterItems.Select(i => i.Value));

            var canvas = (SKCanvasView)page.FindByName("SkCanvasView");
            Assert.True(Paints(page, canvas, p => p != SKColors.White));
            // The current value starts at the first reading: 12.6 at 03:00.
            Assert.Equal(("12.6В", Today.AddHours(3)), (chart.CurrentValue, chart.CurrentTime));

            var area = (Grid)canvas.Parent;
            var touch = area.Effects.OfType<TouchEffect>().Single();
            // A release at the canvas's right edge, x = width − 1, selects the last reading of the
            // day.
            _app.Do(() => touch.OnTouchAction(area, new TouchActionEventArgs(1, TouchActionType.Released, new Xamarin.Forms.Point(canvas.Width - 1, 50), false)));
            // The last reading is 14.0 at 21:00, shown as "14В" because the trailing zero is
            // dropped.
            Assert.Equal(("14В", Today.AddHours(21)), (chart.CurrentValue, chart.CurrentTime));
            Assert.Empty(Toasts);
        }

        [Fact]
        public void ParameterChartFromTheStateTabOnlyForReadingsWithStatistics()
        {
            _app.SignIn();
            var state = _app.ViewModel<StatePageViewModel>();
            ParameterState Reading(string key) => state.DeviceState.ParameterStates.Single(p => p.Key == key);

            // temperatureOut has no statistics, so the tap throws and the State tab stays current.
            Assert.Throws<InvalidOperationException>(() => _app.Tap(state.GoToParameterStateCommand, Reading("temperatureOut")));
            Assert.IsType<StateView>(_app.Page);

            _app.Tap(state.GoToParameterStateCommand, Reading("fuel"));
            var chart = _app.ViewModel<StatsParameterPageViewModel>();
            Assert.Equal("Уровень топлива", chart.InternalTitle);
            PickDay(chart, Today);
            // The fuel readings of today in the user's time: 45, 44 and 42 at 03, 11 and 21
            // o'clock.
            Assert.Equal(new[] { 3, 11, 21 }, chart.StatsParameterItems.Select(i => i.Time.Hour));
            Assert.Equal(new[] { 45f, 44f, 42f }, chart.StatsParameterItems.Select(i => i.Value));
        }

        /// <summary>Taps "Выбрать диапазон статистики" and picks the dates in the popup's two date cells.</summary>
        private DateRangeSelectionViewModel PickRange(StatsSummaryPageViewModel stats, DateTime from, DateTime to)
        {
            _app.Tap(stats.PickDateCommand);
            var range = _app.ViewModel<DateRangeSelectionViewModel>();
            var cells = DateCells();
            // The popup opens with the period that is shown now.
            Assert.Equal((stats.From, stats.To), (cells[0].Date, cells[1].Date));
            _app.Do(() =>
            {
                cells[0].Date = from;
                cells[1].Date = to;
            });
            // The popup's view model follows the date cells.
            Assert.Equal((from, to), (range.From, range.To));
            return range;
        }

        /// <summary>
        /// The cells come in the order of the list's sections: index 0 is the start and index 1 the
        /// end.
        /// </summary>
        private DatePickerCell[] DateCells()
            => _app.Page.FindByName<SettingsView>("Settings").Root.SelectMany(s => s).OfType<DatePickerCell>().ToArray();

        /// <summary>Taps the toolbar's calendar and picks the day in the date picker.</summary>
        private void PickDay(StatsParameterPageViewModel chart, DateTime day)
        {
            _app.Tap(chart.PickDateCommand);
            // The calendar button opens a platform DatePickerDialog, the newest of the recorded
            // dialogs.
            var dialog = (DatePickerDialog)ActivityLauncher.Dialogs.Last();
            // Android's DatePicker counts months from zero, so one is taken off.
            dialog.DatePicker.UpdateDate(day.Year, day.Month - 1, day.Day);
            // The positive button confirms the date.
            _app.Do(() => dialog.GetButton((int)DialogButtonType.Positive).PerformClick());
            Assert.Equal(day, chart.OccurredAt);
        }

        /// <summary>Lays the page out on a phone-sized screen; true when the canvas then drew a pixel that matches.</summary>
        private bool Paints(Page page, SKCanvasView canvas, Func<SKColor, bool> drawn)
        {
            var painted = false;
            // Takes a snapshot of the surface once it is drawn and looks for any pixel that
            // matches.
            canvas.PaintSurface += (sender, e) =>
            {
                using var image = e.Surface.Snapshot();
                using var bitmap = SKBitmap.FromImage(image);
                painted = bitmap.Pixels.Any(drawn);
            };
            // Lays the page out at 360 by 640 so that the canvas gets a size and draws; the result
            // is read after Do returns.
            _app.Do(() => page.Layout(new Rectangle(0, 0, 360, 640)));
            return painted;
        }

        /// <summary>Taps the cell of that title in the visible sections of the page's settings list.</summary>
        private void TapCell(string title)
        {
            // The page's content is a layout that holds exactly one SettingsView; Single throws
            // otherwise.
            var view = ((Layout<View>)((ContentPage)_app.Page).Content).Children.OfType<SettingsView>().Single();
            // Hidden sections are skipped, and the first cell with that title is taken.
            var cell = view.Root.Where(s => s.IsVisible).SelectMany(s => s).OfType<CellBase>().First(c => c.Title == title);
            _app.Do(() => cell.SendTapped());
        }

        private StatsSummaryPageViewModel OpenStatistics()
        {
            OpenReports();
            TapCell(Strings.StatsSummaryTitle);
            Assert.IsType<StatsSummaryPage>(_app.Page);
            var stats = _app.ViewModel<StatsSummaryPageViewModel>();
            // Rows are null until the statistics have loaded.
            _app.WaitUntil(() => stats.StatsItems != null, "the statistics");
            return stats;
        }

        private void OpenReports()
        {
            _app.SignIn();
            // The flyout's binding context holds the main menu, and a tap on its reports item
            // opens the reports menu.
            var menu = (MainMenuViewModel)((MainPage)App.Current.MainPage).Flyout.BindingContext;
            _app.Tap(menu.SelectItemCommand, menu.Items.Single(i => i.Title == Strings.ReportsTitle));
            Assert.IsType<StatsMenuPage>(_app.Page);
        }

        /// <summary>The toasts since the sign-in.</summary>
        private string[] Toasts => _app.ToastsSinceSignIn().ToArray();
    }
}
