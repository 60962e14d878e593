/*
 * Builds the list of device parameters that can be opened as charts. InitializeAsync reads the
 * cached device state, turns its additional states into ParameterState items through the provider,
 * and keeps only items whose MagicSystemsType is set. Selecting a parameter opens
 * StatsParameterPageViewModel with that parameter. The command is enabled only while
 * HasInternetConnection is true.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.State;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Stats
{
  public class StatsParameterMenuPageViewModel : BasePageViewModel
  {
    private readonly IViewModelPresenter _viewModelPresenter;
    private readonly IDeviceStateProvider _deviceStateProvider;

    public StatsParameterMenuPageViewModel(IViewModelPresenter viewModelPresenter, IDeviceStateProvider deviceStateProvider)
    {
      _viewModelPresenter = viewModelPresenter;
      _deviceStateProvider = deviceStateProvider;
      // The value is copied once at construction, so later changes to App.IsProviderMagicSystems
      // are not reflected here.
      IsProviderMagicSystems = App.IsProviderMagicSystems;

      GoToParameterChartCommand = new AsyncCommand<ParameterState>(GoToParameterChartAsync, CanGoToParameterChart);
    }

    public override async Task InitializeAsync(CancellationToken ct)
    {
      // Only the cached response is used, and its AdditionalStates are read directly, so the cache
      // is expected to hold a response by this point.
      var deviceStateResponse = await _deviceStateProvider.GetDeviceStateResponseFromCacheAsync(ct);
      var parameters = _deviceStateProvider.GetParameterStates(deviceStateResponse.AdditionalStates);

      var parametersWithoutActions = new ObservableCollection<ParameterState>();

      foreach (var parameter in parameters)
      {
        // Items with no MagicSystemsType are dropped; the kept items stay in the provider's order.
        if (parameter.MagicSystemsType != null)
        {
          parametersWithoutActions.Add(parameter);
        }
      }

      // A new collection is assigned rather than the existing one being filled, which raises a
      // single Parameters notification for the whole list.
      Parameters = new ObservableCollection<ParameterState>(parametersWithoutActions);
    }

    private ObservableCollection<ParameterState> _parameters;

    public ObservableCollection<ParameterState> Parameters
    {
      get => _parameters;
      set
      {
        _parameters = value;
        OnPropertyChanged(nameof(Parameters));
      }
    }

    private bool _isProviderMagicSystems;

    public bool IsProviderMagicSystems
    {
      get => _isProviderMagicSystems;
      set
      {
        _isProviderMagicSystems = value;
        OnPropertyChanged(nameof(IsProviderMagicSystems));
      }
    }

    public AsyncCommand<ParameterState> GoToParameterChartCommand { get; set; }

    /// <summary>
    /// The parameter is ignored; availability depends only on the connection state held by the base
    /// class.
    /// </summary>
    private bool CanGoToParameterChart(ParameterState parameterState) => HasInternetConnection;

    private async Task GoToParameterChartAsync(ParameterState parameterState, CancellationToken ct)
    {
      await _viewModelPresenter.OpenViewModelAsync(typeof(StatsParameterPageViewModel), ct, parameterState);
    }
  }
}
