// Stand-in for the Rg.Plugins.Popup package: the entry the phone's back button goes through.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// A back press goes to the top popup first: its OnBackButtonPressed returning false
        /// closes it. With no popup shown the handler (the page's own back handling) runs and
        /// false is returned.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var popupNavigation = PopupNavigation.Instance;
            var page = popupNavigation.PopupStack.LastOrDefault();
            if (page == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }

            if (!page.SendBackButtonPressed())
            {
                popupNavigation.RemovePageAsync(page);
            }

            return true;
        }
    }
}
