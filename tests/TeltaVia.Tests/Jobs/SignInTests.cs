using System;
using System.Linq;
using System.Text.Json.Nodes;
using Server;
using TeltaVia.Models.Settings.CustomNodes;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Settings;
using TeltaVia.ViewModels.Settings.Auth;
using TeltaVia.ViewModels.State;
using TeltaVia.Views;
using TeltaVia.Views.Settings.Auth;
using TeltaVia.Views.State;
using Xamarin.Essentials;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// The start and signing in (J01-J09, J46): the login page, the demo account, the user agreement, registration
    /// with the texted code, confirming the phone, restoring the password, the PIN and logging out.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SignInTests
    {
        /// <summary>
        /// A number the seed has no user for: `ServerUser` returns null for it until registration
        /// creates the account.
        /// </summary>
        private const string NewPhone = "79995550101";

        private readonly AppFixture _app;

        public SignInTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Matches on userName. The result is null when no user matches, and it throws if two do.
        /// </summary>
        private JsonObject ServerUser(string phone) => _app.Server.State().Data["users"].AsArray().OfType<JsonObject>()
            .SingleOrDefault(u => (string)u["userName"] == phone);

        /// <summary>
        /// The state loads after the tab is shown, so the test first waits for the page, then for
        /// the named vehicle with a non-null state.
        /// </summary>
        private void WaitForStateOf(string vehicleName)
        {
            _app.WaitUntil(() => _app.Page is StateView, "the State tab");
            var state = _app.ViewModel<StatePageViewModel>();
            _app.WaitUntil(() => state.VehicleName == vehicleName && state.DeviceState != null, "the state of " + vehicleName);
        }

        [Fact]
        public void StartWithoutPinOpensTheHomePageWithTheActiveDeviceAndBackReturnsToIt()
        {
            _app.SignIn();

            // The restart keeps the stored session, and no PIN is set, so the app opens straight
            // on the home page.
            _app.Start(fresh: false);

            WaitForStateOf("Лада Веста");
            _app.CloseFirstUsePages();
            Assert.Equal(new[] { typeof(HomePage) }, _app.Stack.Select(p => p.GetType()));
            _app.Route(Routes.About());
            Assert.IsType<AboutPage>(_app.Page);
            // Back from the routed About page returns to the State tab, and the stack holds only
            // the home page, as before.
            _app.Do(() => _app.Activity.OnBackPressed());
            _app.CloseFirstUsePages();
            Assert.IsType<StateView>(_app.Page);
            Assert.Equal(new[] { typeof(HomePage) }, _app.Stack.Select(p => p.GetType()));
        }

        [Fact]
        public void LoginSendsNothingForABlankFieldShowsTheServersErrorThenSignsIn()
        {
            var login = _app.FirstRun();

            // A blank password (a single space) sends no request. `HasErrors` stays false, since
            // the server was never asked.
            _app.Do(() => { login.Username = "+" + AppFixture.SeedLogin; login.Password = " "; });
            _app.Tap(login.LoginCommand);
            Assert.False(login.HasErrors);

            _app.Do(() => login.Password = "wrong1");
            _app.Tap(login.LoginCommand);
            Assert.True(login.HasErrors);
            // The message shown is the server's reply to the wrong password.
            Assert.Equal("Неверный логин или пароль", login.ErrorMessage);
            _app.Do(() => login.Password = AppFixture.SeedPassword);
            // Editing the password clears the server's error.
            Assert.False(login.HasErrors);

            _app.Tap(login.LoginCommand);
            WaitForStateOf("Лада Веста");
            Assert.DoesNotContain(_app.Stack, p => p is LoginPage);
        }

        [Fact]
        public void DemoAccountOpensWithoutConfirmationAndTheAgreementOpensInTheBrowser()
        {
            var login = _app.FirstRun();

            _app.Tap(login.ShowUserAgreementCommand);
            Assert.Equal(new Uri(AppSettings.UserAgreementUri),
                StandIn.Requests.Last(r => r.Api == "Browser.OpenAsync").Argument);

            // The demo account goes straight to the State tab, with no confirmation step.
            _app.Tap(login.LoginAsDemoCommand);
            WaitForStateOf("Лада Веста");
            Assert.DoesNotContain(_app.Stack, p => p is LoginPage);
        }

        [Fact]
        public void RegistrationChecksThePasswordsThenConfirmsTheTextedCodeAndSignsIn()
        {
            _app.Tap(_app.FirstRun().RouteToRegistrationCommand);
            var registration = _app.ViewModel<RegistrationPageViewModel>();
            _app.Type("FullNameEntry", "Иван Петров");
            _app.Type("PhoneNumberEntry", "+" + NewPhone);

            _app.Type("PasswordEntry", "abc1");
            _app.Type("PasswordConfirmationEntry", "abc1");
            _app.Click("RegisterButton");
            // A four-character password is refused against the six-character minimum before
            // anything is sent.
            Assert.Equal(new[] { "Пароль должен быть не короче 6 символов" }, registration.GetErrors("Password"));
            _app.Type("PasswordEntry", "abc123");
            _app.Type("PasswordConfirmationEntry", "abc124");
            _app.Click("RegisterButton");
            Assert.Equal(new[] { "Пароли не совпадают" }, registration.GetErrors("PasswordConfirmation"));
            // Neither refused attempt reached the server, so no user exists yet.
            Assert.Null(ServerUser(NewPhone));

            _app.Type("PasswordConfirmationEntry", "abc123");
            _app.Click("RegisterButton");
            Assert.True(registration.CanInputConfirmationCode);
            // The third attempt creates the user unconfirmed and texts a code. The code is read
            // back from the server's last SMS for that number.
            Assert.False((bool)ServerUser(NewPhone)["phoneNumberConfirmed"]);
            _app.Type("ConfirmationCodeEntry", _app.Server.State().LastSmsCode[NewPhone]);
            _app.Click("ConfirmRegistrationButton");

            // Signed in with no vehicle yet: the objects list opens and asks which kind to add.
            _app.WaitUntil(() => _app.Page is ObservableObjectTypeSelectPage, "the choice of a vehicle to add");
            Assert.DoesNotContain(_app.Stack, p => p is LoginPage || p is RegistrationPage);
            Assert.True((bool)ServerUser(NewPhone)["phoneNumberConfirmed"]);
            Assert.Equal("Иван Петров", (string)ServerUser(NewPhone)["fullName"]);
        }

        [Fact]
        public void UnconfirmedAccountWithASpecialCharacterPasswordConfirmsItsPhoneAfterLogin()
        {
            _app.Tap(_app.FirstRun().RouteToRegistrationCommand);
            _app.Type("FullNameEntry", "Иван Петров");
            _app.Type("PhoneNumberEntry", "+" + NewPhone);
            _app.Type("PasswordEntry", "abc12!#");
            _app.Type("PasswordConfirmationEntry", "abc12!#");
            _app.Click("RegisterButton");
            // Leaving before typing the code leaves the account created but unconfirmed.
            _app.Do(() => _app.Activity.OnBackPressed());   // leaves before typing the code
            Assert.IsType<LoginPage>(_app.Page);

            // Signing in to the unconfirmed account opens the phone confirmation page instead of
            // the home page.
            _app.Login(NewPhone, "abc12!#");

            var confirm = _app.ViewModel<ConfirmRegistrationPageViewModel>();
            // Ok with no code entered is rejected as a wrong code.
            _app.Tap(confirm.OkCommand);
            Assert.True(confirm.HasErrors);
            Assert.Equal("Неверный код подтверждения", confirm.ErrorMessage);
            // A new code is texted. `LastSmsCode` then holds that code, which is the one typed
            // next.
            _app.Tap(confirm.RetrySMSCommand);
            Assert.Equal("SMS с кодом отправлено", _app.Toasts.Last());
            _app.Do(() => confirm.ConfirmationCode = _app.Server.State().LastSmsCode[NewPhone]);
            _app.Tap(confirm.OkCommand);

            _app.WaitUntil(() => _app.Page is ObservableObjectTypeSelectPage, "the choice of a vehicle to add");
            Assert.DoesNotContain(_app.Stack, p => p is LoginPage || p is ConfirmRegistrationPage);
            Assert.True((bool)ServerUser(NewPhone)["phoneNumberConfirmed"]);
        }

        [Fact]
        public void ForgottenPasswordIsReplacedWithTheTextedCode()
        {
            _app.Tap(_app.FirstRun().RestorePasswordCommand);
            var restore = _app.ViewModel<RestorePasswordPageViewModel>();
            _app.Type("PhoneNumberEntry", "+" + AppFixture.SeedLogin);
            // A "!" is refused here, with a text that does not offer it.
            _app.Type("NewPasswordEntry", "newpas2!");
            _app.Type("ConfirmPasswordEntry", "newpas2!");
            _app.Click("RestoreButton");
            Assert.Equal(new[] { "Пароль должен содержать латинские буквы и цифры" }, restore.GetErrors("NewPassword"));
            // The refused password sends no code, so the code field stays closed.
            Assert.False(restore.CanInputConfirmationCode);

            _app.Type("NewPasswordEntry", "newpass2");
            _app.Type("ConfirmPasswordEntry", "newpass2");
            _app.Click("RestoreButton");
            Assert.True(restore.CanInputConfirmationCode);

            _app.Type("ConfirmationCodeEntry", _app.Server.State().LastSmsCode[AppFixture.SeedLogin]);
            _app.Click("ConfirmRestoreButton");
            // After the code is confirmed the app returns to the login page, where the new
            // password signs in.
            Assert.IsType<LoginPage>(_app.Page);

            _app.Login(AppFixture.SeedLogin, "newpass2");
            WaitForStateOf("Лада Веста");
        }

        [Fact]
        public void PinSetUpFromTheStateTabUnlocksTheNextStartAndFiveWrongOnesOpenTheLogin()
        {
            _app.FirstRun();
            // `FirstRun` and `Login` are used instead of `SignIn`, so the first-use hints stay
            // open and lead to the PIN suggestion.
            _app.Login();
            _app.WaitUntil(() => _app.Page is TeltaVia.Views.Tooltip.TooltipStatePage, "the state hint");
            // The answer is queued before the hint is closed, because the suggestion appears as a
            // dialog right after it.
            _app.Answer("Настроить PIN-код");   // the suggestion that follows the hint
            _app.Tap(_app.ViewModel<TeltaVia.ViewModels.Tooltip.TooltipStatePageViewModel>().TooltipOkCommand);
            var setUp = _app.ViewModel<AltAuthPageViewModel>();
            _app.WaitUntil(() => setUp.AltAuthMessage == "Придумайте код для быстрого входа", "the PIN set-up");
            _app.TypePin("1234");
            // The second entry repeats the first as a check. Here they differ, so the set-up
            // starts over. The next two entries match, which sets the PIN.
            _app.TypePin("1243");
            Assert.Equal("Проверочные коды не совпадают", setUp.AltAuthMessage);
            _app.TypePin("1234");
            _app.TypePin("1234");
            Assert.DoesNotContain(_app.Stack, p => p is AltAuthPage);
            _app.CloseFirstUsePages();

            // The restart with a stored PIN opens the PIN request before anything else.
            _app.Start(fresh: false);
            var unlock = _app.ViewModel<AltAuthPageViewModel>();
            _app.WaitUntil(() => unlock.AltAuthMessage == "Введите код или приложите палец", "the PIN request");
            Assert.False(unlock.CheckFingerprintCommand.CanExecute(null));   // no sensor on the stand-in
            _app.TypePin("1111");
            Assert.Equal("Неправильный код. Попробуйте еще раз", unlock.AltAuthMessage);
            _app.TypePin("1");   // a new attempt: the dots are red no longer
            Assert.NotEqual(Xamarin.Forms.Color.Red, EventsTests.Find<Xamarin.Forms.Frame>(_app.Page).BackgroundColor);
            // "1" followed by "234" makes the right PIN, so the unlock goes through to the home
            // page.
            _app.TypePin("234");
            WaitForStateOf("Лада Веста");
            Assert.DoesNotContain(_app.Stack, p => p is AltAuthPage);

            _app.Start(fresh: false);
            unlock = _app.ViewModel<AltAuthPageViewModel>();
            _app.WaitUntil(() => unlock.AltAuthMessage != null, "the PIN request");
            foreach (var pin in new[] { "1111", "2222", "3333", "4444" })
                _app.TypePin(pin);
            Assert.Equal("Неправильный код. Осталась одна попытка", unlock.AltAuthMessage);
            _app.TypePin("5555");
            Assert.IsType<LoginPage>(_app.Page);
            // After that sign-out, a password login goes to the home page with no PIN request in
            // the stack.
            _app.Login();
            WaitForStateOf("Лада Веста");
            Assert.DoesNotContain(_app.Stack, p => p is AltAuthPage || p is LoginPage);
        }

        [Fact]
        public void PinIsSetChangedAndTurnedOffInTheAuthorisationSettings()
        {
            _app.SignIn();
            _app.Choose("SettingsId");
            var settings = _app.ViewModel<SettingPageViewModel>();
            _app.Tap(settings.GoToSettingsNodeCommand, settings.SettingsNodes.OfType<AuthSettingsNode>().Single());
            var auth = _app.ViewModel<AuthSettingsGroupPageViewModel>();
            Assert.Equal("Выключено", auth.AltAuthByPinStatusDescription);

            // The queued OK answers the dialog that turning the PIN on raises.
            _app.Answer("OK");
            _app.Tap(auth.ChangeAuthByPinStatusCommand);
            _app.WaitUntil(() => _app.ViewModel<AltAuthPageViewModel>().AltAuthMessage != null, "the PIN set-up");
            _app.TypePin("1234");
            _app.TypePin("1234");
            Assert.Equal("Включено", auth.AltAuthByPinStatusDescription);

            // With a PIN already set, the same command asks what to do. Choosing to change it runs
            // the set-up again and returns to the authorisation page.
            _app.Answer("Сменить PIN-код");
            _app.Tap(auth.ChangeAuthByPinStatusCommand);
            _app.WaitUntil(() => _app.ViewModel<AltAuthPageViewModel>().AltAuthMessage != null, "the PIN change");
            _app.TypePin("5678");
            _app.TypePin("5678");
            Assert.IsType<AuthSettingsGroupPage>(_app.Page);

            // The restart asks for the changed PIN, so 5678 unlocks it.
            _app.Start(fresh: false);
            _app.WaitUntil(() => _app.ViewModel<AltAuthPageViewModel>().AltAuthMessage != null, "the PIN request");
            _app.TypePin("5678");
            WaitForStateOf("Лада Веста");

            _app.Choose("SettingsId");
            settings = _app.ViewModel<SettingPageViewModel>();
            _app.Tap(settings.GoToSettingsNodeCommand, settings.SettingsNodes.OfType<AuthSettingsNode>().Single());
            auth = _app.ViewModel<AuthSettingsGroupPageViewModel>();
            _app.Answer("Выключить");
            _app.Tap(auth.ChangeAuthByPinStatusCommand);
            Assert.Equal("Выключено", auth.AltAuthByPinStatusDescription);

            _app.Start(fresh: false);
            WaitForStateOf("Лада Веста");
            Assert.DoesNotContain(_app.Stack, p => p is AltAuthPage || p is LoginPage);
        }

        [Fact]
        public void LogoutFromTheMenuOpensTheLoginWhereTheLastAccountSignsInOffline()
        {
            _app.SignIn();

            _app.Choose("LogoutId");   // the confirmation is cancelled
            Assert.DoesNotContain(_app.Stack, p => p is LoginPage);
            _app.Answer("OK");
            _app.Choose("LogoutId");
            // The output log records the alert's title, its text, its buttons and the answer
            // given.
            Assert.Contains("[alert] Выход: Выйти из учётной записи? [OK|Отмена] -> OK", _app.Lines);
            Assert.IsType<LoginPage>(_app.Page);

            _app.Do(() => StandIn.NetworkAccess = NetworkAccess.None);
            try
            {
                var login = _app.ViewModel<LoginPageViewModel>();
                // Offline, the demo login cannot run.
                Assert.False(login.LoginAsDemoCommand.CanExecute(null));
                _app.Do(() => { login.Username = "+" + AppFixture.SeedLogin; login.Password = "password2"; });
                _app.Tap(login.LoginCommand);
                // Offline, a wrong password is checked against the last account signed in, with no
                // server reply.
                Assert.Equal("Пользователь с таким логином и паролем не найден", login.ErrorMessage);
                // The seed account's right password signs in offline as that last account.
                _app.Login();
                _app.WaitUntil(() => !_app.Stack.Any(p => p is LoginPage), "the login page to close");
            }
            finally
            {
                // The network is restored directly rather than through `_app.Do`, so it comes back
                // even when the app's side has failed.
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }
    }
}
