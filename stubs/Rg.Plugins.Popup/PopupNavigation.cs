// Stand-in for the Rg.Plugins.Popup package: the popup stack, shown at once (no animation); on Android, in the window
// of the activity given to Popup.Init.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Keeps the popups over the application's main page as the platform shows them: a pushed
    /// popup gets the main page as Parent and receives Appearing; a removed one receives
    /// Disappearing and loses its Parent. BindingContext is left to whoever pushes the page.
    /// </summary>
    public class PopupNavigation : IPopupNavigation
    {
        private readonly List<PopupPage> _popupStack = new List<PopupPage>();

        private PopupNavigation()
        {
        }

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => _popupStack.ToList();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_popupStack.Contains(page))
            {
                throw new InvalidOperationException("The page has already been pushed.");
            }

#if ANDROID
            // Shown in the window of a destroyed activity, the popup goes with it at once.
            if (Popup.IsWindowGone)
            {
                return Task.CompletedTask;
            }
#endif

            _popupStack.Add(page);
            page.Parent = Application.Current?.MainPage;
            ((IPageController)page).SendAppearing();

            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (_popupStack.Count == 0)
            {
                throw new InvalidOperationException("No popup page in the stack.");
            }

            return RemovePageAsync(_popupStack[_popupStack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (_popupStack.Count > 0)
            {
                await PopAsync(animate);
            }
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_popupStack.Remove(page))
            {
                throw new InvalidOperationException("The page is not in the popup stack.");
            }

            ((IPageController)page).SendDisappearing();
            page.Parent = null;

            return Task.CompletedTask;
        }
    }
}
