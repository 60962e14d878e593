using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Tooltip;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// A first run of the seed account up to its home page: the app started fresh, signed in, and the popups of a
    /// first run (the state tooltip, then "what's new") closed as the user closes them.
    /// </summary>
    public static class FirstRun
    {
        /// <summary>Returns how many toasts the run has shown so far (a previous run's app can add its own).</summary>
        public static int SignIn(AppFixture app)
        {
            app.Start();
            app.Login();
            // The popup stack is the process's: the app of a previous run, closed, can still put its first-run popups
            // on it. Their buttons reach that app's presenter and close nothing, so they are taken off as the fixture's
            // start takes off the popups left open. This run's "what's new", closed by its button, comes last.
            var closed = false;
            while (true)
            {
                while (PopupNavigation.Instance.PopupStack.LastOrDefault() is PopupPage popup)
                {
                    if (popup.BindingContext is UpdatePageViewModel update)
                        app.Tap(update.CloseCommand);
                    else if (popup.BindingContext is TooltipStatePageViewModel tooltip)
                        app.Tap(tooltip.TooltipOkCommand);
                    if (PopupNavigation.Instance.PopupStack.Contains(popup))
                        app.Do(() => PopupNavigation.Instance.RemovePageAsync(popup));
                    else
                        closed |= popup.BindingContext is UpdatePageViewModel;
                }

                if (closed)
                    return app.Toasts.Count;
                app.WaitUntil(() => PopupNavigation.Instance.PopupStack.Count > 0, "the first-run popups");
            }
        }
    }
}
