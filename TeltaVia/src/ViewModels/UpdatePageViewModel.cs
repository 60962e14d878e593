/*
 * Shows an informational page whose header, body text, footer text and image name are fixed in the
 * constructor, and reports through ResultSource when the user leaves it. Both commands log an
 * analytics event recording whether the redirect was chosen, set the result to true, and close the
 * page by its type. The redirect command also routes to the SIM card services screen before
 * closing. ResultSource is true on both paths, so it signals only that the page was dismissed, not
 * which choice was made.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;

namespace TeltaVia.ViewModels
{
  public class UpdatePageViewModel : BaseViewModel, IResultPageViewModel<bool>
  {
    private readonly IViewModelPresenter _viewModelPresenter;
    private readonly IRouter _router;

    private  string _textLowerUpdatePage;
    private  string _textUpdatePage;
    private  string _textHeaderUpdate;
    private  string _imageContext;

    public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

    public UpdatePageViewModel(IViewModelPresenter viewModelPresenter, IRouter router)
    {
      _viewModelPresenter = viewModelPresenter;
      _router = router;

      CloseCommand = new AsyncCommand(CloseAsync);

      RedirectOsagoCommand = new AsyncCommand(RedirectOsagoAsync);

      // The displayed texts are fixed here and invite the user to calculate an insurance policy
      // price in the Services section; ImageContext holds the image name the page binds to.
      TextHeaderUpdate = "ОСАГО";
      TextUpdatePage = "В приложении в разделе Услуги теперь можно сделать расчёт стоимости полиса ОСАГО для вашего автомобиля. Цены вас приятно удивят! ";
      TextLowerUpdatePage = "Приобрести ЕОСАГО вы можете сразу же после электронного расчёта при помощи электронного платежа.";
      ImageContext = "osago";
    }

    /// <summary>
    /// Adds nothing beyond the base initialization.
    /// </summary>
    public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
    {
      await base.InitializeAsync(ct, parameters);
    }

    private async Task CloseAsync(CancellationToken ct)
    {
      // The event name and property key are the same as on the redirect path; only the "No" or
      // "Yes" value tells the two choices apart in analytics.
      Analytics.TrackEvent("Update Page", new Dictionary<string, string>() { { "Clicked redirect to services", "No" } });
      ResultSource.SetResult(true);
      // The page is closed by its type rather than by this instance.
      await _viewModelPresenter.CloseViewModelAsync(GetType());
    }

    private async Task RedirectOsagoAsync(CancellationToken ct)
    {
      Analytics.TrackEvent("Update Page", new Dictionary<string, string>() { { "Clicked redirect to services", "Yes" } });
      // The result is set before routing, and the page is closed only after the route call
      // finishes, so an exception from routing leaves the page open with its result already set.
      ResultSource.SetResult(true);
      await _router.RouteAsync(Routes.SimCardServices(), ct);
      await _viewModelPresenter.CloseViewModelAsync(GetType());
    }

    public AsyncCommand CloseCommand { get; set; }

    public AsyncCommand RedirectOsagoCommand { get; set; }

    public string TextLowerUpdatePage
    {
      get => _textLowerUpdatePage;
      set
      {
        _textLowerUpdatePage = value;
        OnPropertyChanged(nameof(TextLowerUpdatePage));
      }
    }

    public string TextUpdatePage
    {
      get => _textUpdatePage;
      set
      {
        _textUpdatePage = value;
        OnPropertyChanged(nameof(TextUpdatePage));
      }
    }

    public string TextHeaderUpdate
    {
      get => _textHeaderUpdate;
      set
      {
        _textHeaderUpdate = value;
        OnPropertyChanged(nameof(TextHeaderUpdate));
      }
    }

    public string ImageContext
    {
      get => _imageContext;
      set
      {
        _imageContext = value;
        OnPropertyChanged(nameof(ImageContext));
      }
    }
  }
}
