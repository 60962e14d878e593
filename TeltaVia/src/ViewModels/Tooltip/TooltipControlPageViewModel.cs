/*
 * One-button tooltip page. Its OK command completes ResultSource with true and then closes the
 * page through the presenter, so a caller awaiting the result learns the tooltip was acknowledged.
 */
using System.Windows.Input;
using TeltaVia.Extensions;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;

namespace TeltaVia.ViewModels.Tooltip
{
  public class TooltipControlPageViewModel : BasePageViewModel, IResultPageViewModel<bool>
  {
    private readonly IViewModelPresenter _viewModelPresenter;

    public AsyncResultSource<bool> ResultSource { get; } = new AsyncResultSource<bool>();

    public TooltipControlPageViewModel(IViewModelPresenter viewModelPresenter)
    {
      _viewModelPresenter = viewModelPresenter;
      TooltipOkCommand = new Command(TooltipOk, CanTooltipOk);
    }

    public ICommand TooltipOkCommand { get; }

    /// <summary>
    /// The method is async void because the Xamarin.Forms Command here takes a synchronous action.
    /// The result is set before the close call.
    /// </summary>
    private async void TooltipOk()
    {
      ResultSource.SetResult(true);
      await _viewModelPresenter.CloseViewModelAsync(this);
    }

    /// <summary>
    /// Always true, so the OK button is never disabled.
    /// </summary>
    private bool CanTooltipOk() => true;
  }
}
