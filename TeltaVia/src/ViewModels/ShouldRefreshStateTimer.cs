/*
 * Drives a periodic refresh callback in two modes: normal mode calls it every 5 seconds, often
 * mode calls it every second, and a separate 60-second timer leaves often mode by calling
 * SwitchToNormalMode on its first tick. Subscribe gives the same callback to both refresh timers.
 * Mode decides which timers Pause stops and Resume starts, so Mode should be set before Resume is
 * called. Each TaskTimer runs its own async loop, which Start begins and Stop cancels. A loop
 * cancelled partway through a wait remembers the time left, and its next Start waits only that
 * remainder at first.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace TeltaVia.ViewModels
{
  public class ShouldRefreshStateTimer
  {
    private static readonly TimeSpan OftenRefreshInterval = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan NormalRefreshInterval = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan OftenModeInterval = TimeSpan.FromSeconds(60);

    private readonly TaskTimer _normalRefreshTimer;
    private readonly TaskTimer _oftenRefreshTimer;
    private readonly TaskTimer _oftenModeTimer;

    public ShouldRefreshStateTimer()
    {
      Mode = ShouldRefreshStateTimerMode.Normal;
      _oftenRefreshTimer = new TaskTimer(OftenRefreshInterval);
      _normalRefreshTimer = new TaskTimer(NormalRefreshInterval);
      _oftenModeTimer = new TaskTimer(OftenModeInterval);
      // The often-mode timer's callback is attached here, not through Subscribe, so Unsubscribe
      // leaves it in place.
      _oftenModeTimer.Subscribe(SwitchToNormalMode);
    }

    public void Subscribe(Func<CancellationToken, Task> refreshFunc)
    {
      _oftenRefreshTimer.Subscribe(refreshFunc);
      _normalRefreshTimer.Subscribe(refreshFunc);
    }

    public void Unsubscribe()
    {
      _oftenRefreshTimer.Unsubscribe();
      _normalRefreshTimer.Unsubscribe();
    }

    /// <summary>
    /// Stops the current mode's timers first, then restarts the normal timer with an immediate
    /// refresh. When the often-mode timer's tick calls this, Pause cancels that same timer, so its
    /// loop exits after this returns instead of ticking again. The token is ignored, and the
    /// completed task lets this method serve as a TaskTimer callback.
    /// </summary>
    public Task SwitchToNormalMode(CancellationToken arg)
    {
      Pause();
      Mode = ShouldRefreshStateTimerMode.Normal;
      _normalRefreshTimer.Start(true);
      return Task.FromResult(true);
    }

    public ShouldRefreshStateTimerMode Mode { get; set; }

    public void Pause()
    {
      switch (Mode)
      {
        case ShouldRefreshStateTimerMode.Normal:
          _normalRefreshTimer.Stop();
          break;
        case ShouldRefreshStateTimerMode.Often:
          _oftenModeTimer.Stop();
          _oftenRefreshTimer.Stop();
          break;
      }
    }

    /// <summary>
    /// In normal mode, resetDelay true makes the refresh run at once; false waits before the first
    /// call. In either case the first wait is the remainder saved at the last Stop if it is
    /// positive, otherwise a full interval. Often mode always refreshes at once and continues the
    /// 60-second countdown from its remainder. For example, pausing 20 seconds into often mode
    /// leaves about 40 seconds.
    /// </summary>
    public void Resume(bool resetDelay)
    {
      switch (Mode)
      {
        case ShouldRefreshStateTimerMode.Normal:
          _normalRefreshTimer.Start(resetDelay);
          break;
        case ShouldRefreshStateTimerMode.Often:
          _oftenModeTimer.Start();
          _oftenRefreshTimer.Start(true);
          break;
      }
    }
  }

  public class TaskTimer
  {
    private readonly Stopwatch _stopwatch;
    private Func<CancellationToken, Task> _func;
    private readonly TimeSpan _interval;
    /// <summary>
    /// Remainder of an interrupted wait. It is set when the loop is cancelled and cleared after
    /// each completed tick. For example, stopping a 5-second timer 2 seconds into its wait leaves
    /// about 3 seconds.
    /// </summary>
    private TimeSpan _delay;
    private CancellationTokenSource _cts;


    public TaskTimer(TimeSpan interval)
    {
      _stopwatch = new Stopwatch();
      _interval = interval;
    }

    public void Subscribe(Func<CancellationToken, Task> func)
    {
      _func = func;
    }

    public void Unsubscribe()
    {
      _func = null;
    }

    public void Stop()
    {
      if (_cts != null && !_cts.IsCancellationRequested)
      {
        _cts.Cancel();
      }
    }

    /// <summary>
    /// Each call replaces _cts with a new source, so Stop reaches only the loop that was started
    /// last.
    /// </summary>
    public async void Start(bool shouldCallAtFirstInterval = false)
    {
      var realInterval = TimeSpan.Zero;
      try
      {
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        var isFirstInterval = true;

        while (!ct.IsCancellationRequested)
        {
          // A null callback, for example after Unsubscribe, ends the loop through the same catch
          // block as cancellation, so a remainder is recorded here too.
          if (_func == null)
          {
            throw new OperationCanceledException();
          }

          if (shouldCallAtFirstInterval & isFirstInterval)
          {
            await _func(ct);
          }

          _stopwatch.Restart();

          // Only the first wait of a run can use the saved remainder; every later wait is the full
          // interval.
          realInterval = isFirstInterval && _delay > TimeSpan.Zero
            ? _delay
            : _interval;

          if (isFirstInterval)
          {
            isFirstInterval = false;
          }

          await Task.Delay(realInterval, ct);

          if (_func == null)
          {
            throw new OperationCanceledException();
          }

          await _func(ct);

          _stopwatch.Stop();
          _delay = TimeSpan.Zero;
        }
      }
      catch (OperationCanceledException)
      {
        // Elapsed is counted from just before the wait, so cancelling during the wait gives the
        // unexpired time: a 5-second interval cancelled at 1.5 seconds leaves 3.5. If the callback
        // runs past the interval, the result is zero or negative, and the next Start ignores it
        // because it uses only positive values.
        _delay = realInterval - _stopwatch.Elapsed;
      }
    }
  }
}
