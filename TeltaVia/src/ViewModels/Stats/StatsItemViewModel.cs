/*
 * Wraps one statistics summary model as a read-only display row. It copies the model's period and
 * measurements and derives flags the view can bind to. Level and Childs let rows form a tree, and
 * IsExpanded opens or closes a row while also updating its button text.
 */
using System;
using System.Collections.Generic;
using TeltaVia.Models.Stats;

namespace TeltaVia.ViewModels.Stats
{
  public class StatsItemViewModel : NotifyPropertyChanged
  {
    public StatsItemViewModel(int level, StatsSummaryItemModel statsItemModel)
    {
      Level = level;

      From = statsItemModel.From;
      To = statsItemModel.To;
      // A row is visible only when its start and end differ, and a difference in time of day alone
      // is enough.
      IsVisible = From != To;

      AverageSpeed = statsItemModel.AverageSpeed;
      MaxSpeed = statsItemModel.MaxSpeed;
      Distance = statsItemModel.Distance;
      IsZeroDistance = Distance == decimal.Zero;
      TravelTime = statsItemModel.TravelTime;

      // A missing engine time becomes 0, and HasEngineTime records whether a value was actually
      // present, so a real zero can be told apart from a missing one.
      EngineTime = statsItemModel.EngineTime.GetValueOrDefault();
      HasEngineTime = statsItemModel.EngineTime.HasValue;
    }

    private bool _isExpanded;

    public bool IsExpanded
    {
      get => _isExpanded;
      set
      {
        _isExpanded = value;
        OnPropertyChanged(nameof(IsExpanded));
        // ExpandDirectionText is computed from IsExpanded, so it has to be announced here for
        // bound text to change.
        OnPropertyChanged(nameof(ExpandDirectionText));
      }
    }

    public string ExpandDirectionText => IsExpanded ? "Свернуть" : "Подробнее";

    public decimal Distance { get; }

    public bool IsZeroDistance { get; }

    public decimal AverageSpeed { get; }

    public decimal MaxSpeed { get; }

    public int TravelTime { get; }

    public int EngineTime { get; }

    public bool HasEngineTime { get;}

    public int Level { get; }

    public DateTime From { get; }

    public DateTime To { get; }

    public StatsItemViewModel[] Childs { get; set; }

    public bool IsVisible { get; set; }
  }
}
