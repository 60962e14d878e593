/*
 * Exercises the driving-score pages that are reached from the main menu, on the shared app fixture
 * and its seed server. One test checks the day's score, its bar, colours and ranking, then pulls
 * to refresh after editing the server's score and opens the reference page. The other walks the
 * history by week, month, year and a picked period, and checks each chart's labels against seed
 * days computed relative to today. Expected labels are built with the Days helper in ru-RU format,
 * so they match the app's text on any machine culture.
 */
using System;
using System.Globalization;
using System.Linq;
using Server;
using TeltaVia.Models.DrivingScore;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.DrivingScore;
using TeltaVia.ViewModels.Stats;
using TeltaVia.Views;
using TeltaVia.Views.DrivingScore;
using TeltaVia.Views.Stats;
using Xamarin.Forms;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// Driving score (J44) from the main menu: the day's score of the active car, its history by week, month, year
    /// and a chosen period, and the reference page. The seed scores d1 87 % today and keeps its daily scores of the
    /// last days (today and the six before it, 10, 20, 35 and 40 days back).
    /// </summary>
    [Collection(AppCollection.Name)]
    public class DrivingScoreTests
    {
        /// <summary>
        /// Used to format the expected day and month labels in Russian, the language of the app's
        /// chart labels.
        /// </summary>
        private static readonly CultureInfo Russian = new CultureInfo("ru-RU");

        private readonly AppFixture _app;

        public DrivingScoreTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void MenuOpensTheDaysScoreAndItsReference()
        {
            var score = OpenDrivingScore();
            var toasts = _app.Toasts.Count;
            Assert.Equal("Оценка вождения", score.Title);
            Assert.Equal("87 %", score.Score);
            // Checked to three decimal places, because the bar fraction is a float.
            Assert.Equal(0.87f, score.ScoreBar, 3);
            Assert.Equal(Color.Orange, score.ScoreProgressBarColor);
            Assert.Equal((2, 1, 0, 3), (score.Speed, score.Accelerations, score.Brakes, score.Turns));
            Assert.Equal((Color.Orange, Color.Orange, Color.Gray, Color.Orange),
                (score.SpeedIconColor, score.AccelerationsIconColor, score.BrakesIconColor, score.TurnsIconColor));
            // Trim and the split-and-join below remove extra spacing around the numbers, so only
            // the digits and single spaces are compared.
            Assert.Equal("1 520", score.Position.Trim());
            Assert.Equal("из 48 210", string.Join(" ", score.UserCount.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            Assert.False(score.IsLoading);

            // The day's score changes on the server; the user pulls the page down.
            lock (_app.Server.State())
                _app.Server.State().Data["drivingScore"]["d1"]["day"]["score"] = 91;
            var refresh = EventsTests.Find<RefreshView>(_app.Page);
            // Sets IsRefreshing the way a renderer does when the user pulls down; the page
            // reloads, and the flag must be cleared again afterwards.
            _app.Do(() => ((IElementController)refresh).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true));
            Assert.Equal("91 %", score.Score);
            Assert.False(refresh.IsRefreshing);

            _app.Tap(score.ReferenceCommand);
            Assert.IsType<DrivingScoreReference>(_app.Page);
            _app.Do(() => _app.Activity.OnBackPressed());
            // Going back from the reference returns to the same view model, not a new one, and no
            // toast appears along the way.
            Assert.Same(score, _app.ViewModel<DrivingScorePageViewModel>());
            Assert.Equal(toasts, _app.Toasts.Count);
        }

        [Fact]
        public void HistoryByWeekMonthYearAndAPeriodOfAtMostFourteenDays()
        {
            _app.Tap(OpenDrivingScore().OpenHistoryCommand);
            Assert.IsType<DrivingScoreHistoryPage>(_app.Page);
            var history = _app.ViewModel<DrivingScoreHistoryPageViewModel>();
            Assert.Equal("История оценок", history.Title);
            // The default week runs from seven days ago to today, but the chart's first bar is day
            // -6, because the seed has no score for day -7.
            Assert.Equal((DateTime.Today.AddDays(-7), DateTime.Today), (history.From, history.To));
            Assert.Equal(Days(-6, -5, -4, -3, -2, -1, 0), history.BarChart.Entries.Select(e => e.Label));
            Assert.Equal(new[] { "90 %", "85 %", "88 %", "92 %", "78 %", "84 %", "87 %" }, history.BarChart.Entries.Select(e => e.ValueLabel));

            _app.Tap(history.UpdateCommand, PeriodType.Month);
            Assert.Equal(DateTime.Today.AddMonths(-1), history.From);
            // A month back reaches day -20 but not days -35 or -40, so nine bars remain.
            Assert.Equal(Days(-20, -10, -6, -5, -4, -3, -2, -1, 0), history.BarChart.Entries.Select(e => e.Label));

            _app.Tap(history.UpdateCommand, PeriodType.Year);
            Assert.Equal(DateTime.Today.AddYears(-1), history.From);
            // The year view has one bar per month. Distinct keeps the first time each month name
            // appears, so seed days in the same month share one label.
            var months = new[] { -40, -35, -20, -10, 0 }.Select(d => DateTime.Today.AddDays(d).ToString("MMM", Russian)).Distinct();
            Assert.Equal(months, history.BarChart.Entries.Select(e => e.Label));

            _app.Tap(history.UpdateCommand, PeriodType.Period);
            Assert.IsType<DateRangeSelectionPage>(_app.Page);
            var range = _app.ViewModel<DateRangeSelectionViewModel>();
            _app.Do(() => range.From = DateTime.Today.AddDays(-20));
            _app.Tap(range.ContinueCommand);
            // A 20-day range is over the 14-day limit: the toast appears and the range page stays
            // open.
            Assert.Equal("Нельзя выбрать диапазон больше чем 14 дней", _app.Toasts.Last());
            Assert.IsType<DateRangeSelectionPage>(_app.Page);
            _app.Do(() =>
            {
                range.From = DateTime.Today.AddDays(-10);
                range.To = DateTime.Today.AddDays(-3);
            });
            // A valid 7-day range (day -10 to day -3) returns to the same history view model, and
            // only the seed days inside that range become bars.
            _app.Tap(range.ContinueCommand);
            Assert.Same(history, _app.ViewModel<DrivingScoreHistoryPageViewModel>());
            Assert.Equal((DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-3)), (history.From, history.To));
            Assert.Equal(Days(-10, -6, -5, -4, -3), history.BarChart.Entries.Select(e => e.Label));
            Assert.False(history.IsEmpty);
        }

        private static string[] Days(params int[] days)
        {
            // Formats each offset from today as "dd MMM" in ru-RU, the form the chart uses for day
            // labels.
            return days.Select(d => DateTime.Today.AddDays(d).ToString("dd MMM", Russian)).ToArray();
        }

        /// <summary>From the start, through the home page, to the menu's driving score.</summary>
        private DrivingScorePageViewModel OpenDrivingScore()
        {
            // Starts the app and reaches the home page the same way the SIM-card tests do.
            SimCardTests.StartHome(_app);
            var menu = (MainMenuViewModel)App.Current.MainMenu.BindingContext;
            var item = menu.Items.Single(i => i.Title == "Оценка вождения");
            Assert.Equal("\uF4C5", item.IconPath);
            _app.Tap(menu.SelectItemCommand, item);
            Assert.IsType<DrivingScorePage>(_app.Page);
            return _app.ViewModel<DrivingScorePageViewModel>();
        }
    }
}
