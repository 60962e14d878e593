/*
 * Shows a Xamarin.Forms Element as a view and closes a view by its Type, animated unless animate
 * is false. It also navigates back to the root.
 */
using System.Threading.Tasks;
using TeltaVia.ViewModels.Common;
using TeltaVia.Views.Common;
using Xamarin.Forms;

namespace TeltaVia.Services.Presenter
{
    public interface IViewPresenter
    {
        Task OpenViewAsync(Element view);
        Task CloseViewAsync(System.Type viewType, bool animate = true);
        Task NavigateToRootAsync();
    }
}
