/*
 * Loads driving-score history for a chosen period and turns it into a bar chart with one colored
 * bar per returned item. Setting Selection runs UpdateCommand, which calls
 * PrepareDrivingScoreHistoryAsync. That method asks GetDrivingScoreHistory for the data, which
 * first moves From and To to the period's range and, for a custom period, opens a date-range
 * dialog; the method then builds the chart entries and replaces BarChart. Initialization loads the
 * week view before base initialization runs. Errors during a load are logged and shown as a toast
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using SkiaSharp;
using Microcharts;
using TeltaVia.Api.Extensions;
using TeltaVia.Models;
using TeltaVia.Models.DrivingScore;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device.DrivingScore;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;
using TeltaVia.ViewModels.Stats;

namespace TeltaVia.ViewModels.DrivingScore
{
    public class DrivingScoreHistoryPageViewModel:BasePageViewModel
    {
        private readonly IDrivingScoreService _drivingScoreService;
        private readonly IToastPresenter _toastPresenter;
        private readonly IViewModelPresenter _viewModelPresenter;

        public DrivingScoreHistoryPageViewModel(
            IDrivingScoreService drivingScoreService,
            IToastPresenter toastPresenter, 
            IViewModelPresenter viewModelPresenter)
        {
            _drivingScoreService = drivingScoreService;
            _toastPresenter = toastPresenter;
            _viewModelPresenter = viewModelPresenter;
            // Starts with the same seven-day range the week view uses, so the bound dates are set
            // before the first load.
            To = DateTime.Today;
            From = DateTime.Today.AddDays(-7);
            UpdateCommand = new AsyncCommand<PeriodType>(PrepareDrivingScoreHistoryAsync);
        }
       
        public override async Task InitializeAsync(CancellationToken ct)
        {
            await RefreshAsync(ct);
            await base.InitializeAsync(ct);
        }

        private async Task RefreshAsync(CancellationToken ct)
        {
            await PrepareDrivingScoreHistoryAsync(PeriodType.Week, ct);
        }

        public AsyncCommand<PeriodType> UpdateCommand { get; set; }

        private async Task PrepareDrivingScoreHistoryAsync(PeriodType periodType, CancellationToken ct)
        {
            try {
                _log.Debug(nameof(RefreshAsync) + ": Started.");
                
                // Null when the custom-period dialog is dismissed; the chart and IsEmpty then keep
                // what the last load produced.
                var drivingScoreHistory = await GetDrivingScoreHistory(periodType, ct);
                // A fresh list on each run, so the new BarChart never shares entries with the
                // previous one.
                _drivingScoreHistoryEntries = new List<ChartEntry>();
                
                if (drivingScoreHistory != null)
                {
                    IsEmpty = drivingScoreHistory.Items.Count == 0;

                    foreach (var scoreItem in drivingScoreHistory.Items)
                    {
                        // The year view labels each bar with the abbreviated month name and the
                        // other views with day and abbreviated month, both in the ru-RU culture;
                        // the value label is the score with a percent sign, so 72 gives "72 %".
                        var entry = new ChartEntry(scoreItem.Score)
                        {
                            Label = periodType == PeriodType.Year ? scoreItem.TimeStamp.FromUnixTimestamp().ToString("MMM", new CultureInfo("ru-RU")) : scoreItem.TimeStamp.FromUnixTimestamp().ToString("dd MMM", new CultureInfo("ru-RU")),
                            ValueLabel = scoreItem.Score + " %",
                        };
                        
                        // The three ranges cover every score: up to 30 is red, above 30 up to 85
                        // is orange, and above 85 is green. For example, 30 is red, 85 is orange
                        // and 86 is green.
                        if (scoreItem.Score <= 30)
                        {
                            entry.Color = SKColors.Red;
                        }

                        if (scoreItem.Score > 30 && scoreItem.Score <= 85)
                        {
                            entry.Color = SKColors.Orange;
                        }

                        if (scoreItem.Score > 85)
                        {
                            entry.Color = SKColors.Green;
                        }
                        _drivingScoreHistoryEntries.Add(entry);
                    }

                    // MaxValue 100 fixes the top of the scale, so bars are drawn against a full
                    // 0–100 range rather than against the largest score in the data.
                    BarChart = new BarChart
                    {
                        Entries = _drivingScoreHistoryEntries,
                        LabelOrientation = Orientation.Default,
                        ValueLabelOrientation = Orientation.Default,
                        LabelTextSize = 30,
                        MaxValue = 100
                    };
                }

                _log.Debug(nameof(RefreshAsync) + ": Finished.");
            }
            catch (Exception exp) {
                // The log text names RefreshAsync even when the load came from UpdateCommand.
                _log.Error($"{nameof(RefreshAsync)}: Failed, {exp.Message}.");
                _toastPresenter.ShowToast(exp.Message);
            }
        }

        /// <summary>
        /// Each case sets From and To before the request, so the bound dates show the range that
        /// was asked for. The string passed to the service selects day or month grouping; only the
        /// year view uses month.
        /// </summary>
        private async Task<DrivingScoreHistoryForPeriod> GetDrivingScoreHistory(PeriodType periodType, CancellationToken ct)
        {
            DrivingScoreHistoryForPeriod drivingScoreHistory;

            switch (periodType)
            {
                case PeriodType.Week:
                    From = DateTime.Today.AddDays(-7);
                    To = DateTime.Today;
                    drivingScoreHistory = await _drivingScoreService.GetDrivingScoreHistory(From, To, "day", ct);
                    break;

                case PeriodType.Month:
                    // AddMonths keeps the day number but clamps it to a shorter month, so a range
                    // ending on the 31st starts on the previous month's last day.
                    From = DateTime.Today.AddMonths(-1);
                    To = DateTime.Today;
                    drivingScoreHistory = await _drivingScoreService.GetDrivingScoreHistory(From, To, "day", ct);
                    break;

                case PeriodType.Year:
                    From = DateTime.Today.AddYears(-1);
                    To = DateTime.Today;
                    drivingScoreHistory = await _drivingScoreService.GetDrivingScoreHistory(From, To, "month", ct);
                    break;

                case PeriodType.Period:
                    // The dialog is seeded with today as both ends and is given a MaxDaysRange of
                    // 14.
                    From = DateTime.Today;
                    To = DateTime.Today;
                    var selectedDateRange = await _viewModelPresenter.OpenViewModelAsync<DateRange>(
                        typeof(DateRangeSelectionViewModel), ct, new NamedParameter("dateRange", new DateRange {From = From, To = To, MaxDaysRange = 14}));
                    // A null from the dialog means no range was chosen; From and To stay on today
                    // and no request is made.
                    if (selectedDateRange == null) return null;
                    From = selectedDateRange.From;
                    To = selectedDateRange.To;
                    OnPropertyChanged(nameof(From));
                    OnPropertyChanged(nameof(To));
                    
                    drivingScoreHistory = await _drivingScoreService.GetDrivingScoreHistory(From, To, "day", ct);
                    break;

                default:
                    // Any other PeriodType throws here, and the caller's catch turns it into a log
                    // entry and a toast.
                    throw new ArgumentOutOfRangeException();
            }
            return drivingScoreHistory;
        }

        private bool _isEmpty;
        public bool IsEmpty
        {
            get => _isEmpty;
            set {
                _isEmpty = value;
                OnPropertyChanged(nameof(IsEmpty));
            }
        }

        private DateTime _from;
        public DateTime From
        {
            get => _from;
            set {
                _from = value;
                OnPropertyChanged(nameof(From));
            }
        }

        private DateTime _to ;
        public DateTime To
        {
            get => _to;
            set {
                _to = value;
                OnPropertyChanged(nameof(To));
            }
        }

        private BarChart _barChart;
        public BarChart BarChart
        {
            get => _barChart;
            set {
                _barChart = value;
                OnPropertyChanged(nameof(BarChart));
            }
        }

        /// <summary>
        /// Holds the entries of the latest load; the current BarChart is given this same list.
        /// </summary>
        private List<ChartEntry> _drivingScoreHistoryEntries;

        private PeriodType _selection;
 
        /// <summary>
        /// Setting this starts a reload without waiting for it, fire-and-forget, and the
        /// cancellation token cannot stop it. The command receives the new Selection value as its
        /// parameter.
        /// </summary>
        public PeriodType Selection { 
            get => _selection;
            set {
                _selection = value;
                OnPropertyChanged(nameof(Selection));
                UpdateCommand.ExecuteAsync(value,CancellationToken.None);
            }
        }
    }
}
