/*
 * Menu view model with two navigation commands, one to the statistics page and one to the
 * parameter menu, each routed by a fixed URI through the injected router. Both commands share the
 * same can-execute rule, reading HasInternetConnection, and the connectivity override tells each
 * command to re-query that rule.
 */
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.ViewModels.Common;
using Xamarin.Essentials;

namespace TeltaVia.ViewModels.Stats
{
  /// <summary>
  /// Entry menu for the stats sections; both entries need a connection.
  /// </summary>
  public class StatsMenuPageViewModel : BasePageViewModel
  {
    private readonly IRouter _router;

    public StatsMenuPageViewModel(IRouter router)
    {
      _router = router;
      // The flag is copied from App once at construction, so later changes to
      // App.IsProviderMagicSystems are not reflected here.
      IsProviderMagicSystems = App.IsProviderMagicSystems;

      GoToStatisticsCommand = new AsyncCommand(GoToStatisticsAsync, CanGoToStatisticsCommand);
      GoToParameterMenuCommand = new AsyncCommand(GoToParameterMenuAsync, CanGoToParameterMenu);
    }

    /// <summary>
    /// Command availability depends on HasInternetConnection, so it is re-evaluated whenever
    /// connectivity changes.
    /// </summary>
    public override void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
      base.OnConnectivityChanged(sender, e);
      GoToStatisticsCommand.ChangeCanExecute();
      GoToParameterMenuCommand.ChangeCanExecute();
    }

    private bool _isProviderMagicSystems;

    public bool IsProviderMagicSystems
    {
      get => _isProviderMagicSystems;
      set
      {
        // The change notification is raised on every set, even when the value is unchanged.
        _isProviderMagicSystems = value;
        OnPropertyChanged(nameof(IsProviderMagicSystems));
      }
    }

    public AsyncCommand GoToStatisticsCommand { get; set; }

    private bool CanGoToStatisticsCommand() => HasInternetConnection;

    private async Task GoToStatisticsAsync(CancellationToken ct)
    {
      // The command's cancellation token is passed on, so cancelling the command also cancels
      // routing.
      await _router.RouteAsync("teltavia://stats", ct);
    }

    public AsyncCommand GoToParameterMenuCommand { get; set; }

    private bool CanGoToParameterMenu() => HasInternetConnection;

    private async Task GoToParameterMenuAsync(CancellationToken ct)
    {
      await _router.RouteAsync("teltavia://statsparametermenu", ct);
    }
  }
}
