using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.Extensions
{
    public static class ViewModelPresenterExtensions
    {
        /// <summary>
        /// Opens the view model of type TViewModel with the given parameters.
        /// </summary>
        public static async Task<TViewModel> OpenViewModelAsync<TViewModel>(this IViewModelPresenter viewModelPresenter,
            CancellationToken ct, params object[] parameters) where TViewModel : BaseViewModel
        {
            return (TViewModel)await viewModelPresenter.OpenViewModelAsync(typeof(TViewModel), ct, parameters);
        }

        /// <summary>
        /// Closes the view opened for this view model.
        /// </summary>
        public static Task CloseViewModelAsync(this IViewModelPresenter viewModelPresenter, BaseViewModel viewModel,
            bool animate = true)
        {
            return viewModelPresenter.CloseViewModelAsync(viewModel.GetType(), animate);
        }
    }
}
