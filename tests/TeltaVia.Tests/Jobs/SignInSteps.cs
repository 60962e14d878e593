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
    /// into the fields of the page shown, clicking its named buttons and pulling its list down.
    /// </summary>
    internal static class SignInSteps
    {
        /// <summary>A first run, on its login page.</summary>
        public static LoginPageViewModel FirstRun(this AppFixture app)
        {
            app.Start();
            app.WaitUntil(() => app.Page is LoginPage, "the login page");
            return app.ViewModel<LoginPageViewModel>();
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

        /// <summary>The user pulls the page's list down.</summary>
        public static void Pull(this AppFixture app)
        {
            var refresh = EventsTests.Find<RefreshView>(app.Page);
            app.Do(() => ((IElementController)refresh).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true));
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
