/*
 * Opens a view model by its Type, passing parameters either as Autofac Parameter objects or as
 * plain objects. Each form can return either the BaseViewModel or a typed TResult. The contract
 * also closes a view model by type, animated unless animate is false, and navigates back to the
 * root.
 */
using Autofac.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.ViewModels.Common;


namespace TeltaVia.Services.Navigation.ViewModelLoader
{
    public interface IViewModelPresenter
    {
        Task<BaseViewModel> OpenViewModelAsync(Type viewModelType, CancellationToken ct, params Parameter[] parameters);
        Task<BaseViewModel> OpenViewModelAsync(Type viewModelType, CancellationToken ct, params object[] parameters);
        Task<TResult> OpenViewModelAsync<TResult>(Type viewModelType, CancellationToken ct, params Parameter[] parameters);
        Task<TResult> OpenViewModelAsync<TResult>(Type viewModelType, CancellationToken ct, params object[] parameters);

        Task CloseViewModelAsync(Type viewModelType, bool animate = true);
        Task NavigateToRootAsync();
    }
}
