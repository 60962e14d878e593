using System.Diagnostics;
using System.Linq;
using System.Threading;
using Rg.Plugins.Popup.Services;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using Xamarin.Forms;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// Steps the sign-in and system-page tests share: a user signed in with the seed account, the main menu, typing
    /// into the fields of the page shown and clicking its named buttons.
    /// </summary>
    internal static class SignInSteps
    {
        /// <summary>
        /// A first run, on its login page. Hints and pages the app run before routes late (a second after its last
        /// load) land on the popup stack, which is the process's: they are taken off until none has come for 1.5 s.
        /// </summary>
        public static LoginPageViewModel FirstRun(this AppFixture app)
        {
            app.Start();
            var quiet = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 1500)
            {
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    Thread.Sleep(50);
                    continue;
                }

                app.Do(() => PopupNavigation.Instance.PopAllAsync(false));
                quiet.Restart();
            }

            app.WaitUntil(() => app.Page is LoginPage, "the login page");
            return app.ViewModel<LoginPageViewModel>();
        }

        /// <summary>A first run signed in with the seed account, its state hint and "what's new" closed.</summary>
        public static void SignIn(this AppFixture app, bool rememberPassword = false)
        {
            app.FirstRun();
            app.Do(() => app.ViewModel<LoginPageViewModel>().RememberPassword = rememberPassword);
            app.Login();
            app.CloseFirstUsePages();
        }

        /// <summary>
        /// Closes the state hint and "what's new" as a user does when they come (each a second after the last), until
        /// none has come for 1.5 s.
        /// </summary>
        public static void CloseFirstUsePages(this AppFixture app)
        {
            var quiet = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 1500)
            {
                var viewModel = app.Page?.BindingContext;
                if (viewModel is TooltipStatePageViewModel hint)
                    app.Tap(hint.TooltipOkCommand);
                else if (viewModel is UpdatePageViewModel update)
                    app.Tap(update.CloseCommand);
                else
                {
                    Thread.Sleep(50);
                    continue;
                }

                quiet.Restart();
            }
        }

        /// <summary>Taps the main menu's item (SettingsId, CarsId, AboutId, LogoutId ...).</summary>
        public static void Choose(this AppFixture app, string menuItemId)
        {
            var menu = (MainMenuViewModel)App.Current.MainMenu.BindingContext;
            app.Tap(menu.SelectItemCommand, menu.Items.Single(i => i.Id == menuItemId));
        }

        /// <summary>Types into the named field of the page shown, as the keyboard does (the field's mask applies).</summary>
        public static void Type(this AppFixture app, string entryName, string text)
        {
            var page = app.Page;
            app.Do(() => page.FindByName<MaterialEntry>(entryName).EntryField.Text = text);
        }

        /// <summary>Clicks the named button of the page shown.</summary>
        public static void Click(this AppFixture app, string buttonName)
        {
            var page = app.Page;
            app.Do(() => ((IButtonController)page.FindByName<Button>(buttonName)).SendClicked());
        }

        /// <summary>Taps the digits on the PIN keypad.</summary>
        public static void TypePin(this AppFixture app, string pin)
        {
            var keypad = app.ViewModel<AltAuthPageViewModel>();
            foreach (var digit in pin)
                app.Tap(keypad.TapPinCommand, digit.ToString());
        }
    }
}
