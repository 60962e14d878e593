/*
 * Turns a list of per-period statistics items into five chart series: distance, travel time,
 * engine time, average speed and maximum speed. InitializeAsync reads the items and the From and
 * To dates from positional parameters. If the first parameter is not a list of StatsItemViewModel,
 * it shows a toast and stops. Otherwise, each series gets one entry per item with a numeric value,
 * a formatted value label and a day.month label. Each series is published through its own
 * notifying property in the reverse of the input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.Stats;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Stats
{
  public class StatsChartsPageViewModel : BasePageViewModel
  {
    private readonly IToastPresenter _toastPresenter;

    public StatsChartsPageViewModel(IToastPresenter toastPresenter)
    {
      _toastPresenter = toastPresenter;
    }

    public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
    {
      await base.InitializeAsync(ct, parameters);

      // The list is expected at index 0. Once a list is found there, callers must also pass
      // DateTime values at indexes 1 and 2 for the casts below.
      var statsItems = parameters.Any() ? parameters.GetValue(0) as List<StatsItemViewModel> : null;
      if (statsItems == null)
      {
        _toastPresenter.ShowToast("Ошибка при передаче данных статистики для построения графиков и диаграмм");
        return;
      }

      From = parameters.Any() ? (DateTime) parameters.GetValue(1) : DateTime.MinValue;
      To = parameters.Any() ? (DateTime) parameters.GetValue(2) : DateTime.MaxValue;
      
      PrepareStatsDataForCharts(statsItems);
    }

    private void PrepareStatsDataForCharts(List<StatsItemViewModel> statsItems)
    {
      var distanceChartList = new List<StatsSummaryEntry>();
      var travelTimeChartList = new List<StatsSummaryEntry>();
      var engineTimeChartList = new List<StatsSummaryEntry>();
      var averageSpeedChartList = new List<StatsSummaryEntry> ();
      var maxSpeedChartList = new List<StatsSummaryEntry>();

      foreach (var statsItem in statsItems)
      {
        // Decimal values are narrowed to float for the chart value, while the label formats the
        // original decimal with at most two decimals: 12.3456 shows as "12.35" and 7.5 as "7.5".
        var distanceEntry = new StatsSummaryEntry((float)statsItem.Distance)
        {
          ValueLabel = $"{statsItem.Distance:0.##}",
          Label = GetStatsItemLabel(statsItem)
        };
        distanceChartList.Add(distanceEntry);

        // Durations keep their integer seconds as the value; only the label is converted to hours
        // and minutes.
        var travelTimeEntry = new StatsSummaryEntry(statsItem.TravelTime)
        {
          ValueLabel = SecondsToTime(statsItem.TravelTime),
          Label = GetStatsItemLabel(statsItem)
        };
        travelTimeChartList.Add(travelTimeEntry);

        var engineTimeEntry = new StatsSummaryEntry(statsItem.EngineTime)
        {
          ValueLabel = SecondsToTime(statsItem.EngineTime),
          Label = GetStatsItemLabel(statsItem)
        };
        engineTimeChartList.Add(engineTimeEntry);

        var averageSpeedEntry = new StatsSummaryEntry((float)statsItem.AverageSpeed)
        {
          ValueLabel = $"{statsItem.AverageSpeed:0.##}",
          Label = GetStatsItemLabel(statsItem)
        };
        averageSpeedChartList.Add(averageSpeedEntry);

        var maxSpeedEntry = new StatsSummaryEntry((float)statsItem.MaxSpeed)
        {
          ValueLabel = $"{statsItem.MaxSpeed:0.##}",
          Label = GetStatsItemLabel(statsItem)
        };
        maxSpeedChartList.Add(maxSpeedEntry);
      }

      // Reversing flips the input order, so the first item in the list becomes the last chart
      // point.
      distanceChartList.Reverse();
      travelTimeChartList.Reverse();
      engineTimeChartList.Reverse();
      averageSpeedChartList.Reverse();
      maxSpeedChartList.Reverse();

      // Each series is assigned as a new List through its setter, so a change notification is
      // raised once per chart.
      DistanceChart = new List<StatsSummaryEntry>(distanceChartList);
      TravelTimeChart = new List<StatsSummaryEntry>(travelTimeChartList);
      EngineTimeChart = new List<StatsSummaryEntry>(engineTimeChartList);
      AverageSpeedChart = new List<StatsSummaryEntry>(averageSpeedChartList);
      MaxSpeedChart = new List<StatsSummaryEntry>(maxSpeedChartList);
    }

    /// <summary>
    /// An item whose start and end differ gets "dd.MM - dd.MM", otherwise a single "dd.MM". The
    /// comparison includes time of day, so two times on the same day still produce a range label. A
    /// null item gives an empty label.
    /// </summary>
    private string GetStatsItemLabel(StatsItemViewModel statsItem)
    {
      if (statsItem == null)
      {
        return string.Empty;
      }

      if (statsItem.From != statsItem.To)
      {
        return $"{statsItem.From:dd.MM} - {statsItem.To:dd.MM}";
      }
      else
      {
        return statsItem.From.ToString("dd.MM");
      }
    }

    /// <summary>
    /// Hours come from TotalHours, so durations of a day or more keep counting hours. Minutes are
    /// added only when non-zero, and leftover seconds are dropped. For example, 90061 seconds is 25
    /// h 1 min 1 s and shows as "25 ч 1 мин", 3600 shows as "1 ч", and 59 shows as "0 ч".
    /// </summary>
    private string SecondsToTime(int seconds)
    {
      var timeSpan = TimeSpan.FromSeconds(seconds);
      return $"{(int)timeSpan.TotalHours} ч" + (timeSpan.Minutes > 0 ? $" {timeSpan.Minutes} мин" : string.Empty);
    }

    /// <summary>
    /// From and To are only stored and announced for display; they do not filter the items.
    /// </summary>
    private DateTime _from;

    public DateTime From
    {
      get => _from;
      set
      {
        _from = value;
        OnPropertyChanged(nameof(From));
      }
    }

    private DateTime _to;

    public DateTime To
    {
      get => _to;
      set
      {
        _to = value;
        OnPropertyChanged(nameof(To));
      }
    }

    private List<StatsSummaryEntry> _distanceChart;

    public List<StatsSummaryEntry> DistanceChart
    {
      get => _distanceChart;
      set
      {
        _distanceChart = value;
        OnPropertyChanged(nameof(DistanceChart));
      }
    }

    private List<StatsSummaryEntry> _travelTimeChart;

    public List<StatsSummaryEntry> TravelTimeChart
    {
      get => _travelTimeChart;
      set
      {
        _travelTimeChart = value;
        OnPropertyChanged(nameof(TravelTimeChart));

      }
    }

    private List<StatsSummaryEntry> _engineTimeChart;

    public List<StatsSummaryEntry> EngineTimeChart
    {
      get => _engineTimeChart;
      set
      {
        _engineTimeChart = value;
        OnPropertyChanged(nameof(EngineTimeChart));
      }

    }

    private List<StatsSummaryEntry> _maxSpeedChart;

    public List<StatsSummaryEntry> MaxSpeedChart
    {
      get => _maxSpeedChart;
      set
      {
        _maxSpeedChart = value;
        OnPropertyChanged(nameof(MaxSpeedChart));
      }
    }

    private List<StatsSummaryEntry> _averageSpeedChart;

    public List<StatsSummaryEntry> AverageSpeedChart
    {
      get => _averageSpeedChart;
      set
      {
        _averageSpeedChart = value;
        OnPropertyChanged(nameof(AverageSpeedChart));
      }
    }
  }
}
