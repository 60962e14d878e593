/*
 * Lists aggregated statistics for a date range as an expandable tree. RefreshAsync runs on every
 * resume and after a new range is picked, and it replaces StatsItems with top-level items at level
 * 0. LoadDetailsAsync expands an item by inserting its children right after it; the children are
 * fetched once for the item's own range and cached in Childs. It collapses an item by removing the
 * deeper rows that follow it. The chart commands open StatsChartsPageViewModel with either the
 * visible rows or an item's children, plus the matching range.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using TeltaVia.Models;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Services.Stats;
using TeltaVia.ViewModels.Common;
using TeltaVia.Services.Storage.PermanentLocalSettings;
using TeltaVia.Models.DeviceStates;
using Xamarin.Essentials;

namespace TeltaVia.ViewModels.Stats
{
    /// <summary>
    /// Реализует <see cref="StatsSummaryPageViewModel" />
    /// </summary>
    public class StatsSummaryPageViewModel : BasePageViewModel
    {
        private readonly IStatsService _statsService;
        private readonly IToastPresenter _toastPresenter;
        private readonly IViewModelPresenter _viewModelPresenter;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public StatsSummaryPageViewModel(IStatsService statsService,
            IToastPresenter toastPresenter, IViewModelPresenter viewModelPresenter)
        {
            _statsService = statsService;
            _toastPresenter = toastPresenter;
            _viewModelPresenter = viewModelPresenter;

            // To must be set first because From is derived from _to. The range defaults to the
            // start of yesterday's month through yesterday, so on 1 April it runs from 1 March to
            // 31 March.
            To = DateTime.Today.AddDays(-1);
            From = new DateTime(_to.Year, _to.Month, 1);

            PickDateCommand = new AsyncCommand(PickDateAsync);
            LoadDetailsCommand = new AsyncCommand<StatsItemViewModel>(LoadDetailsAsync);
            ShowRootStatsChartCommand = new AsyncCommand(ShowRootStatsChartAsync, CanShowRootStatsChart);
            ShowStatsChartCommand = new AsyncCommand<StatsItemViewModel>(ShowStatsChartAsync, CanShowStatsChart);
        }

        private async Task RefreshAsync(CancellationToken ct)
        {
            try
            {
                IsLoading = true;

                var summaryItems = await _statsService.GetSummary(ct, _from, _to);
                // A new collection replaces the old one, so any expanded rows and cached Childs
                // from before are dropped with it.
                StatsItems = new ObservableCollection<StatsItemViewModel>(summaryItems.Select(x => new StatsItemViewModel(0, x)));
            }
            catch (TeltaVia.Exceptions.NoInternetConnectionException)
            {
                return;
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                IsLoading = false;
                // CanShowRootStatsChart depends on IsLoading and StatsItems, so it is re-evaluated
                // once loading ends, with the call posted to the main thread.
                MainThread.BeginInvokeOnMainThread(() => ShowRootStatsChartCommand.ChangeCanExecute());
            }
        }

        /// <inheritdoc />
        public override async Task ResumeAsync()
        {
            // Reloads without cancellation on every resume, before the base resume runs.
            await RefreshAsync(CancellationToken.None);
            await base.ResumeAsync();
        }

        /// <summary>
        /// Дата начала периода.
        /// </summary>
        public DateTime From
        {
            get { return _from; }
            set { _from = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Дата конца периода.
        /// </summary>
        public DateTime To
        {
            get { return _to; }
            set { _to = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Список статистических агрегированных данных
        /// </summary>
        public ObservableCollection<StatsItemViewModel> StatsItems
        {
            get => _statsItems;
            set { _statsItems = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Запущена ли операция
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Команда выбора диапазона дат
        /// </summary>
        public AsyncCommand PickDateCommand { get; set; }

        private async Task PickDateAsync(CancellationToken ct)
        {
            // The range page receives the current range and a 365-day limit through an Autofac
            // named parameter "dateRange". A null result means no range was chosen, and nothing
            // reloads.
            var dateRange = await _viewModelPresenter.OpenViewModelAsync<DateRange>(typeof(DateRangeSelectionViewModel), ct,
                new NamedParameter("dateRange", new DateRange{From = From, To = To, MaxDaysRange = 365}));

            if (dateRange != null)
            {
                From = dateRange.From;
                To = dateRange.To;
                OnPropertyChanged(nameof(From));
                OnPropertyChanged(nameof(To));
                await RefreshAsync(ct);
            }
        }

        /// <summary>
        /// Команда подсчета дочерних элементов и обработки свертывания
        /// </summary>
        public AsyncCommand LoadDetailsCommand { get; set; }

        private async Task LoadDetailsAsync(StatsItemViewModel item, CancellationToken ct)
        {
            try
            {
                // A null item is ignored, and items whose From equals To cannot be expanded.
                if (item != null && item.From != item.To)
                {
                    int index = _statsItems.IndexOf(item);
                    if (item.IsExpanded)
                    {
                        // Rows after the item that sit deeper than it are its shown descendants.
                        // Removing at the same index keeps i fixed while the list shifts, and the
                        // first row at the item's level or shallower ends the run. For a level-0
                        // item followed by rows at levels 1, 2, 1, 0, three rows are removed and
                        // the level-0 row stays.
                        for (int i = index + 1; i < _statsItems.Count;)
                        {
                            if (_statsItems[i].Level <= item.Level)
                            {
                                break;
                            }

                            _statsItems.RemoveAt(i);
                        }

                        item.IsExpanded = false;
                    }
                    else
                    {
                        IsLoading = true;
                        // Children are fetched only on the first expansion; later expansions reuse
                        // Childs without a request.
                        if (item.Childs == null)
                        {
                            var summaryItems = await _statsService.GetSummary(ct, item.From, item.To);
                            item.Childs = summaryItems.Select(x => new StatsItemViewModel(item.Level + 1, x)).ToArray();
                        }

                        foreach (var child in item.Childs)
                        {
                            // Pre-increment places each child directly after the item or the
                            // previous child, which keeps the order from the service.
                            _statsItems.Insert(++index, child);
                        }

                        item.IsExpanded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
                _toastPresenter.ShowToast(ex.Message);
            }
            finally
            {
                IsLoading = false;
                // Expanding or collapsing changes the row count and IsLoading, and both feed
                // CanShowRootStatsChart.
                ShowRootStatsChartCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Команда показа данных в виде графика для корневых элементов
        /// </summary>
        public AsyncCommand ShowRootStatsChartCommand { get; set; }

        private bool CanShowRootStatsChart()
        {
            // Requires a finished load that returned at least one row.
            return !IsLoading && StatsItems != null && StatsItems.Count > 0;
        }

        private async Task ShowRootStatsChartAsync(CancellationToken ct)
        {
            // Passes a snapshot of the visible rows, including any expanded children, followed by
            // the range, as positional parameters.
            await _viewModelPresenter.OpenViewModelAsync(typeof(StatsChartsPageViewModel), ct,
                StatsItems.ToList(), From, To);
        }

        /// <summary>
        /// Команда показа данных в виде графика для вложенных элементов
        /// </summary>
        public AsyncCommand<StatsItemViewModel> ShowStatsChartCommand { get; set; }

        private bool CanShowStatsChart(StatsItemViewModel itemView)
        {
            return !IsLoading;
        }

        private async Task ShowStatsChartAsync(StatsItemViewModel itemView, CancellationToken ct)
        {
            // Childs is filled only by LoadDetailsAsync, so the item must have been expanded at
            // least once before this runs.
            await _viewModelPresenter.OpenViewModelAsync(typeof(StatsChartsPageViewModel), ct,
                itemView.Childs.ToList(), itemView.From, itemView.To);
        }

        private ObservableCollection<StatsItemViewModel> _statsItems;
        private DateTime _from;
        private DateTime _to;
        private bool _isLoading;
    }
}
