using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace TeltaVia.Services.Presenter
{
    /// <summary>
    /// Shows and closes views by the presentation type mapped to their type. A view type that is
    /// not mapped is never shown or closed here: it is a tab or a part of another page.
    /// </summary>
    public class ViewPresenter : IViewPresenter
    {
        private readonly INavigation _navigation;
        private readonly IPopupNavigation _popupNavigation;
        private readonly Dictionary<Type, PresentationType> _presentationTypes;

        public ViewPresenter(INavigation navigation, IPopupNavigation popupNavigation,
            Dictionary<Type, PresentationType> presentationTypes)
        {
            _navigation = navigation;
            _popupNavigation = popupNavigation;
            _presentationTypes = presentationTypes;
        }

        public Task OpenViewAsync(Element view)
        {
            if (!_presentationTypes.TryGetValue(view.GetType(), out var presentationType))
            {
                return Task.CompletedTask;
            }

            return Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
            {
                switch (presentationType)
                {
                    case PresentationType.Default:
                        await _navigation.PushAsync((Page)view);
                        break;
                    case PresentationType.Modal:
                        await _navigation.PushModalAsync((Page)view);
                        break;
                    case PresentationType.Popup:
                        await _popupNavigation.PushAsync((PopupPage)view);
                        break;
                }
            });
        }

        /// <summary>
        /// Closes the topmost shown view of this type; a view that is not shown (any more) is
        /// ignored. A pushed page below the top is removed from the stack.
        /// </summary>
        public Task CloseViewAsync(Type viewType, bool animate = true)
        {
            if (!_presentationTypes.TryGetValue(viewType, out var presentationType))
            {
                return Task.CompletedTask;
            }

            return Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
            {
                switch (presentationType)
                {
                    case PresentationType.Default:
                        var page = _navigation.NavigationStack.LastOrDefault(p => p.GetType() == viewType);
                        if (page == null)
                        {
                            return;
                        }

                        if (page == _navigation.NavigationStack.Last())
                        {
                            await _navigation.PopAsync(animate);
                        }
                        else
                        {
                            _navigation.RemovePage(page);
                        }

                        break;
                    case PresentationType.Modal:
                        var modalPage = _navigation.ModalStack.LastOrDefault();
                        if (modalPage != null && modalPage.GetType() == viewType)
                        {
                            await _navigation.PopModalAsync(animate);
                        }

                        break;
                    case PresentationType.Popup:
                        var popupPage = _popupNavigation.PopupStack.LastOrDefault(p => p.GetType() == viewType);
                        if (popupPage != null)
                        {
                            await _popupNavigation.RemovePageAsync(popupPage, animate);
                        }

                        break;
                }
            });
        }

        /// <summary>
        /// Closes every popup and returns to the root page. Modal pages (sign-in, PIN) stay.
        /// </summary>
        public Task NavigateToRootAsync()
        {
            return Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
            {
                if (_popupNavigation.PopupStack.Count > 0)
                {
                    await _popupNavigation.PopAllAsync();
                }

                await _navigation.PopToRootAsync();
            });
        }
    }
}
