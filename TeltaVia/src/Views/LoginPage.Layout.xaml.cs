/*
 * Builds the login page's layout in code and returns it as the page content root. Each control
 * binds by property name to LoginPageViewModel members, resolved through the page's
 * BindingContext, so renaming a view model property needs no change here. The form's controls sit
 * in a scrollable stack, and a dimmed tooltip overlay sits over the form in the same grid cell.
 * One view model flag, IsTooltipVisible, both shows the overlay and makes the form ignore touches,
 * and the overlay's OK button runs TooltipOkCommand.
 */
using System.Drawing;
using TeltaVia.Helpers;
using TeltaVia.Services;
using TeltaVia.Services.Commands;
using TeltaVia.ViewModels;
using TeltaVia.Views.Common;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

#pragma warning disable SA1600

namespace TeltaVia.Views
{
    public partial class LoginPage : BaseContentPage<LoginPageViewModel>
    {
        public bool ShowInput = false;

        /// <summary>
        /// UsernameEntry is stored on the page rather than in a local, so other members of this
        /// partial class can reach the login field, unlike the other controls here.
        /// </summary>
        private View CreateContent()
        {
            // The email keyboard is chosen because the login field takes an address-style value.
            UsernameEntry = new BorderlessEntry { Placeholder = "Login", Keyboard = Keyboard.Email };
            UsernameEntry.SetBinding(Entry.TextProperty, nameof(LoginPageViewModel.Username));

            var passwordEntry = new BorderlessEntry { Placeholder = "Password", IsPassword = true };
            passwordEntry.SetBinding(Entry.TextProperty, nameof(LoginPageViewModel.Password));

            var rememberSwitch = new Switch();
            rememberSwitch.SetBinding(Switch.IsToggledProperty, nameof(LoginPageViewModel.RememberPassword));

            var rememberRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    rememberSwitch,
                    new Label { Text = "Remember password", VerticalOptions = LayoutOptions.Center },
                },
            };

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(LoginPageViewModel.IsLoading));

            var errorLabel = new Label { TextColor = Color.Red };
            errorLabel.SetBinding(Label.TextProperty, nameof(LoginPageViewModel.ErrorMessage));
            // Visibility follows HasErrors, not whether ErrorMessage has text, so the view model
            // must keep the two in step.
            errorLabel.SetBinding(IsVisibleProperty, nameof(LoginPageViewModel.HasErrors));

            var loginButton = new Button { Text = "Sign in" };
            loginButton.SetBinding(Button.CommandProperty, nameof(LoginPageViewModel.LoginCommand));

            var registrationButton = new Button { Text = "Registration" };
            registrationButton.SetBinding(Button.CommandProperty, nameof(LoginPageViewModel.RouteToRegistrationCommand));

            var demoButton = new Button { Text = "Demo" };
            demoButton.SetBinding(Button.CommandProperty, nameof(LoginPageViewModel.LoginAsDemoCommand));

            var agreementButton = new Button { Text = "User agreement" };
            agreementButton.SetBinding(Button.CommandProperty, nameof(LoginPageViewModel.ShowUserAgreementCommand));

            var restorePasswordButton = new Button { Text = "Forgot password?" };
            restorePasswordButton.SetBinding(Button.CommandProperty, nameof(LoginPageViewModel.RestorePasswordCommand));

            var form = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 12,
                Children =
                {
                    UsernameEntry,
                    passwordEntry,
                    rememberRow,
                    loadingIndicator,
                    errorLabel,
                    loginButton,
                    registrationButton,
                    demoButton,
                    agreementButton,
                    restorePasswordButton,
                },
            };
            // While the tooltip shows, InputTransparent stops taps reaching the form, so no form
            // command can fire behind the overlay.
            form.SetBinding(InputTransparentProperty, nameof(LoginPageViewModel.IsTooltipVisible));

            var tooltipOkButton = new Button { Text = "OK" };
            tooltipOkButton.SetBinding(Button.CommandProperty, nameof(LoginPageViewModel.TooltipOkCommand));

            // Black at 0.6 alpha dims the form without hiding it.
            var tooltip = new ContentView
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.6),
                Content = new StackLayout
                {
                    Padding = new Thickness(20),
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Label { TextColor = Color.White, Text = "Enter your login and password" },
                        tooltipOkButton,
                    },
                },
            };
            tooltip.SetBinding(IsVisibleProperty, nameof(LoginPageViewModel.IsTooltipVisible));

            // With no row or column definitions, both children share cell 0,0, and the later child
            // draws on top, so the tooltip must stay after the ScrollView to cover it.
            return new Grid
            {
                Children =
                {
                    new ScrollView { Content = form },
                    tooltip,
                },
            };
        }
    }
}
