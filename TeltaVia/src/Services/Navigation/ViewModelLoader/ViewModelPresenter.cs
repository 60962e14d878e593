using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using TeltaVia.Services.Presenter;
using TeltaVia.ViewModels.Common;
using Xamarin.Forms;

namespace TeltaVia.Services.Navigation.ViewModelLoader
{
    /// <summary>
    /// Opens a view model: resolves it and the view keyed to its type from the container, binds
    /// them, shows the view and then initializes the view model. A failed initialization is logged
    /// and closes the view, so no page that cannot load stays open, and the opener goes on
    /// (ApiClient throws its 412 exception after opening the action page). Remembers the view type
    /// of each opened view model, so it can be closed by the view model's type.
    /// </summary>
    public class ViewModelPresenter : IViewModelPresenter
    {
        private readonly IViewPresenter _viewPresenter;
        private readonly Dictionary<Type, Type> _viewTypes = new Dictionary<Type, Type>();

        public ViewModelPresenter(IViewPresenter viewPresenter)
        {
            _viewPresenter = viewPresenter;
        }

        /// <summary>
        /// The parameters go to the view model's constructor.
        /// </summary>
        public async Task<BaseViewModel> OpenViewModelAsync(Type viewModelType, CancellationToken ct, params Parameter[] parameters)
        {
            var viewModel = await ShowAsync(viewModelType, parameters);
            await InitializeAsync(viewModel, () => ((IViewModelInitializable)viewModel).InitializeAsync(ct));
            return viewModel;
        }

        /// <summary>
        /// The parameters go to the view model's InitializeAsync.
        /// </summary>
        public async Task<BaseViewModel> OpenViewModelAsync(Type viewModelType, CancellationToken ct, params object[] parameters)
        {
            var viewModel = await ShowAsync(viewModelType);
            await InitializeAsync(viewModel, () => ((IViewModelInitializable)viewModel).InitializeAsync(ct, parameters));
            return viewModel;
        }

        public async Task<TResult> OpenViewModelAsync<TResult>(Type viewModelType, CancellationToken ct, params Parameter[] parameters)
        {
            return await GetResultAsync<TResult>(await OpenViewModelAsync(viewModelType, ct, parameters));
        }

        public async Task<TResult> OpenViewModelAsync<TResult>(Type viewModelType, CancellationToken ct, params object[] parameters)
        {
            return await GetResultAsync<TResult>(await OpenViewModelAsync(viewModelType, ct, parameters));
        }

        public Task CloseViewModelAsync(Type viewModelType, bool animate = true)
        {
            Type viewType;
            lock (_viewTypes)
            {
                if (!_viewTypes.TryGetValue(viewModelType, out viewType))
                {
                    return Task.CompletedTask;
                }
            }

            return _viewPresenter.CloseViewAsync(viewType, animate);
        }

        public Task NavigateToRootAsync()
        {
            return _viewPresenter.NavigateToRootAsync();
        }

        private async Task<BaseViewModel> ShowAsync(Type viewModelType, params Parameter[] parameters)
        {
            var viewModel = (BaseViewModel)IoC.Container.Resolve(viewModelType, parameters);
            var view = IoC.Container.ResolveKeyed<Element>(viewModelType);
            lock (_viewTypes)
            {
                _viewTypes[viewModelType] = view.GetType();
            }

            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => { view.BindingContext = viewModel; });
            await _viewPresenter.OpenViewAsync(view);
            return viewModel;
        }

        private async Task InitializeAsync(BaseViewModel viewModel, Func<Task> initialize)
        {
            try
            {
                await initialize();
            }
            catch (Exception e)
            {
                App.Current?._log?.Error($"{viewModel.GetType().Name}.InitializeAsync: Failed, {e.Message}.", e);
                await CloseViewModelAsync(viewModel.GetType(), false);
            }
        }

        private static Task<TResult> GetResultAsync<TResult>(BaseViewModel viewModel)
        {
            if (viewModel is IResultPageViewModel<TResult> resultPage)
            {
                return resultPage.ResultSource.GetResultAsync();
            }

            throw new InvalidOperationException("Result route mismatch");
        }
    }
}
