/*
 * Dialog view model that edits a From/To date pair taken from a given DateRange and returns the
 * chosen pair through ResultSource. The From and To setters push the other bound along so From
 * never passes To. Continue rejects ranges longer than the allowed number of days by showing a
 * toast and keeping the dialog open. Close reports cancellation. Close and a valid Continue both
 * then close the view model.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Extensions;
using TeltaVia.Models;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Stats
{
  public class DateRangeSelectionViewModel : BaseViewModel, IResultPageViewModel<DateRange>
  {
    private readonly IToastPresenter _toastPresenter;
    private readonly IViewModelPresenter _viewModelPresenter;

    private readonly int _rangeMaxDays;

    ///<inheritdoc cref="IResultPageViewModel{T}"/>
    public AsyncResultSource<DateRange> ResultSource { get; }

    public DateRangeSelectionViewModel(IToastPresenter toastPresenter, IViewModelPresenter viewModelPresenter, DateRange dateRange)
    {
      _toastPresenter = toastPresenter;
      _viewModelPresenter = viewModelPresenter;

      // The fields are set directly, so the incoming range is taken as given without the setters'
      // adjustments; the notifications that follow refresh any bound view.
      _from = dateRange.From;
      _to = dateRange.To;
      _rangeMaxDays = dateRange.MaxDaysRange;

      OnPropertyChanged(nameof(From));
      OnPropertyChanged(nameof(To));

      ResultSource = new AsyncResultSource<DateRange>();

      CloseCommand = new AsyncCommand(Close);
      ContinueCommand = new AsyncCommand(Continue);
    }

    private DateTime _from;

    public DateTime From
    {
      get => _from;
      set
      {
        // Moving From past To drags To to the same value. To's setter still sees the old, earlier
        // From, so it does not call back into this setter.
        if (To < value)
        {
          To = value;
        }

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
        if (From > value)
        {
          From = value;
        }

        _to = value;
        OnPropertyChanged(nameof(To));
      }
    }

    public AsyncCommand CloseCommand { get; set; }

    private async Task Close(CancellationToken ct)
    {
      ResultSource.SetCanceled();
      await _viewModelPresenter.CloseViewModelAsync(this);
    }

    public AsyncCommand ContinueCommand { get; set; }

    private async Task Continue(CancellationToken ct)
    {
      if (!ValidateDateRange(From, To))
      {
        return;
      }

      // Only From and To are set on the returned range.
      ResultSource.SetResult(new DateRange
      {
        From = From,
        To = To
      });

      await _viewModelPresenter.CloseViewModelAsync(this);
    }

    private bool ValidateDateRange(DateTime from, DateTime to)
    {
      // The comparison uses the full time difference, including time of day. With a 31-day limit,
      // To exactly 31 days after From passes, but 31 days and one hour is rejected.
      if ((to - from).TotalDays > _rangeMaxDays)
      {
        _toastPresenter.ShowToast($"Нельзя выбрать диапазон больше чем {_rangeMaxDays} дней");
        return false;
      }

      return true;
    }
  }
}
