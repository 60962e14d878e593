/*
 * Drives the whole app through AppFixture as a user would, covering the Authorization settings:
 * the account, the device's SIM number and password, control phones and the C-code. Every test
 * starts with OpenAuthSettings, whose SignIn gives a fresh run on a newly seeded server, so no
 * test sees another's changes. Steps go through view models and settings cells, using the step
 * helpers imported statically. Results are read back from three places: the toasts since sign-in,
 * the screen-flow lines where outgoing SMS appear as "[request] Sms.ComposeAsync" entries, and the
 * server's JSON state. The class is in the AppCollection because the app is process-global, so
 * these tests never run in parallel.
 */
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using System.Text.Json.Nodes;
using AiForms.Renderers;
using Server;
using TeltaVia.Resources;
using TeltaVia.Services.CCode;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Settings.Auth;
using TeltaVia.Views.Settings.Auth;
using Xunit;
using static TeltaVia.Tests.Jobs.EventsTests;
using static TeltaVia.Tests.Jobs.SettingsSteps;
using EntryCell = AiForms.Renderers.EntryCell;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// Settings, "Authorization": the account, the device's SIM number and password, control phones and the C-code.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class AuthSettingsTests
    {
        // The second seed account: its car's Pandora device shows its SIM number.
        private const string NivaLogin = "79990003344";
        /// <summary>
        /// The second seed account, used where a test needs a device that has a SIM number.
        /// </summary>
        private const string NivaPassword = "password2";

        /// <summary>
        /// The collection's single AppFixture; xUnit hands the same instance to every class in
        /// AppCollection.
        /// </summary>
        private readonly AppFixture _app;

        public AuthSettingsTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void AccountNameEmailAndTimeZoneAreSaved()
        {
            OpenAuthSettings();
            _app.OpenCell(Strings.AccountSettingsTitle);
            var account = _app.ViewModel<AccountSettingsGroupPageViewModel>();
            var cells = Cells(_app.Page);
            // The phone is shown as the only LabelCell that is neither a command cell nor a picker
            // cell; the seed login 79990001122 appears formatted as +7(999)000-11-22.
            Assert.Equal("+7(999)000-11-22", cells.OfType<LabelCell>().Single(c => !(c is CommandCell) && !(c is PickerCell)).Title);
            _app.Set(Cell<EntryCell>(cells, "ФИО"), c => c.ValueText = "Иван Сидоров");
            _app.Set(Cell<EntryCell>(cells, "E-mail"), c => c.ValueText = "sidorov@example.com");
            // Picks the zone whose HoursOffset is 5, which the server must store as dateTimeOffset
            // 5.
            _app.Set(cells.OfType<PickerCell>().Single(), c => c.SelectedValue(account.TimeZones.Single(z => z.HoursOffset == 5)));

            // Queues the button for the confirmation alert the save raises; an alert with nothing
            // queued is cancelled.
            _app.Answer("Да");
            _app.Tap(account.SaveAccountChangesCommand);

            Assert.Equal(new[] { "Изменения сохранены" }, _app.ToastsSinceSignIn());
            var user = User("u1");
            Assert.Equal("Иван Сидоров", (string)user["fullName"]);
            Assert.Equal("sidorov@example.com", (string)user["email"]);
            Assert.Equal(5, (long)user["dateTimeOffset"]);
            // Back on the Authorization page, the account cell's description must show the saved
            // name, so the group page has to refresh after the save.
            _app.Do(() => _app.Activity.OnBackPressed());
            Assert.Equal("Иван Сидоров", Cell<CommandCell>(Cells(_app.Page), Strings.AccountSettingsTitle).Description);
        }

        [Fact]
        public void DeviceSimNumberIsChanged()
        {
            OpenAuthSettings(NivaLogin, NivaPassword);
            var phoneCell = Cell<CommandCell>(Cells(_app.Page), Strings.AuthSettingsSectionDevicePhoneNumberText);
            Assert.Equal("79991112266", phoneCell.Description);

            // SendTapped raises the cell's tap event; running it inside Do keeps it on the main
            // thread and waits until the app is idle.
            _app.Do(() => phoneCell.SendTapped());
            var change = _app.ViewModel<ChangeDevicePhoneNumberPageViewModel>();
            // The number is typed with "+7", and the view model shows it formatted, while the cell
            // and the server keep bare digits.
            _app.Type("+79991112277");
            Assert.Equal("+7(999)111-22-77", change.PhoneNumber);
            _app.Tap(change.OkCommand);

            Assert.IsType<AuthSettingsGroupPage>(_app.Page);
            Assert.Equal("79991112277", phoneCell.Description);
            // d4 is the second account's device, and its first phone entry must hold the new
            // number.
            Assert.Equal("79991112277", (string)Device("d4")["phoneNumbers"][0]["number"]);
            Assert.Empty(_app.ToastsSinceSignIn());
        }

        [Fact]
        public void DeviceLoginPasswordIsChanged()
        {
            OpenAuthSettings();
            _app.Do(() => Cell<CommandCell>(Cells(_app.Page), Strings.AuthSettingsSectionDeviceChangePassText).SendTapped());
            var change = _app.ViewModel<ChangeDeviceLoginAndPassPageViewModel>();
            _app.Do(() =>
            {
                // The seed device's password is 1234, as the server state still shows in the next
                // test.
                change.OldPassword = "1234";
                change.NewPassword = "9876";
                change.ConfirmNewPassword = "9876";
            });
            _app.Tap(change.OkCommand);

            Assert.IsType<AuthSettingsGroupPage>(_app.Page);
            Assert.Equal(new[] { "Пароль устройства изменён успешно" }, _app.ToastsSinceSignIn());
            Assert.Equal("9876", (string)Device("d1")["_password"]);
        }

        [Fact]
        public void UnchangedSimNumberIsNotSent()
        {
            // Re-entering the current number must not be sent: the page stays open on the same
            // view model, a toast explains why and the server keeps the old number.
            OpenAuthSettings(NivaLogin, NivaPassword);
            _app.Do(() => Cell<CommandCell>(Cells(_app.Page), Strings.AuthSettingsSectionDevicePhoneNumberText).SendTapped());
            var change = _app.ViewModel<ChangeDevicePhoneNumberPageViewModel>();
            _app.Type("+79991112266");
            _app.Tap(change.OkCommand);

            Assert.Same(change, _app.Page.BindingContext);
            Assert.Equal(new[] { "Номера телефона активного устройства не изменился, попробуйте еще раз" }, _app.ToastsSinceSignIn());
            Assert.Equal("79991112266", (string)Device("d4")["phoneNumbers"][0]["number"]);
        }

        [Fact]
        public void DevicePasswordIsNotChangedWhenAFieldIsMissingOrWrong()
        {
            OpenAuthSettings();
            _app.Do(() => Cell<CommandCell>(Cells(_app.Page), Strings.AuthSettingsSectionDeviceChangePassText).SendTapped());
            var change = _app.ViewModel<ChangeDeviceLoginAndPassPageViewModel>();
            // Three attempts, each failing one check in turn: only the new password filled
            // (required fields), confirmation 9875 against 9876 (mismatch), then every field
            // filled but old password 4321 (wrong). The toasts must come in this order, and the
            // password stays 1234.
            _app.Do(() => change.NewPassword = "9876");
            _app.Tap(change.OkCommand);
            _app.Do(() =>
            {
                change.OldPassword = "1234";
                change.ConfirmNewPassword = "9875";
            });
            _app.Tap(change.OkCommand);
            _app.Do(() =>
            {
                change.OldPassword = "4321";
                change.ConfirmNewPassword = "9876";
            });
            _app.Tap(change.OkCommand);

            Assert.Equal(new[] { "Не заполнены обязательные поля", "Пароли не совпадают", "Неверный текущий пароль устройства" }, _app.ToastsSinceSignIn());
            Assert.Same(change, _app.Page.BindingContext);
            Assert.Equal("1234", (string)Device("d1")["_password"]);
        }

        [Fact]
        public void ControlPhoneAndMainPhoneAreSetUpBySms()
        {
            OpenAuthSettings();
            var cells = Cells(_app.Page);
            // Two sections share this title; for the seed account only the first, the car's, is
            // visible.
            var sections = Find<SettingsView>(_app.Page).Root.Where(s => s.Title == Strings.AuthSettingsSectionMsTitle).ToList();
            Assert.Equal(new[] { true, false }, sections.Select(s => s.IsVisible));   // the car's section, not the beacon's

            // The cell is taken from sections[0] because the same title exists in the hidden
            // section too.
            _app.Do(() => Cell<CommandCell>(sections[0], Strings.AuthSettingsSectionMsAddPhoneText).SendTapped());
            var add = _app.ViewModel<AddControlPhonePageViewModel>();
            // Typed with a leading 8, the number must go out normalized to +79995550011 in the SMS
            // to the device's number.
            _app.Type("89995550011");
            _app.Tap(add.OkCommand);
            Assert.IsType<AuthSettingsGroupPage>(_app.Page);
            Assert.Contains("[request] Sms.ComposeAsync +79991112233: NEW USER +79995550011", _app.Lines);

            // Initialising sends two SMS: first the C-code alone, then the code followed by INIT
            // about 10 s later, which still fits the fixture's 20 s wait.
            _app.Do(() => Cell<CommandCell>(sections[0], Strings.AuthSettingsSectionMsInitPhoneText).SendTapped());
            EnterCCode("123456");
            Assert.Contains("[request] Sms.ComposeAsync +79991112233: 123456", _app.Lines);
            // The second SMS follows 10 s after the first.
            _app.WaitUntil(() => _app.Lines.Contains("[request] Sms.ComposeAsync +79991112233: 123456 INIT"), "the INIT SMS");
            Assert.Empty(_app.ToastsSinceSignIn());
        }

        [Fact]
        public void CCodeIsChangedBySmsThenReset()
        {
            OpenAuthSettings();
            var cells = Cells(_app.Page);

            // "OK" answers the alert shown before the C-code page opens.
            _app.Answer("OK");
            _app.Do(() => Cell<CommandCell>(cells, Strings.AuthSettingsSectionMsChangeCcodeText).SendTapped());
            Assert.Equal(Strings.OldCCodeText, _app.ViewModel<CCodePageViewModel>().Title);
            EnterCCode("123456");
            // After the old code, a second C-code page asks for the new one, so the test waits
            // until it is shown.
            _app.WaitUntil(() => _app.Page.BindingContext is CCodePageViewModel, "the new C-code");
            Assert.Equal(Strings.NewCCodeText, _app.ViewModel<CCodePageViewModel>().Title);
            EnterCCode("654321");
            // The new code is stored only once the change completes, so the test polls the service
            // instead of reading it once.
            _app.WaitUntil(() => StoredCCode() == "654321", "the new C-code stored");
            Assert.Contains("[request] Sms.ComposeAsync +79991112233: CHANGE C 123456 654321", _app.Lines);

            _app.Answer("OK");
            // A reset asks only for a new code and stores it; no CHANGE C SMS may carry the
            // previous 654321.
            _app.Do(() => Cell<CommandCell>(cells, Strings.AuthSettingsSectionMsResetCcodeText).SendTapped());
            EnterCCode("111111");
            Assert.Equal("111111", StoredCCode());
            Assert.Equal(new[] { "Предыдущий C-код сброшен. Новый C-код сохранен" }, _app.ToastsSinceSignIn());
            Assert.DoesNotContain(_app.Lines, l => l.Contains("CHANGE C 654321"));
        }

        [Fact]
        public void CCodeOfAnotherFormIsRefused()
        {
            OpenAuthSettings();
            _app.Answer("OK");
            _app.Do(() => Cell<CommandCell>(Cells(_app.Page), Strings.AuthSettingsSectionMsChangeCcodeText).SendTapped());
            _app.WaitUntil(() => _app.Page.BindingContext is CCodePageViewModel, "the C-code page");
            var ccode = _app.ViewModel<CCodePageViewModel>();
            // Five digits, one short of the six used elsewhere; OK must raise an error alert,
            // answered by the queued "OK", and the page must stay.
            _app.Do(() => ccode.CCode = "12345");
            _app.Answer("OK");
            _app.Tap(ccode.OkCommand);

            Assert.Contains(_app.Lines, l => l.StartsWith("[alert] " + Strings.ErrorTitle + ": " + Strings.InvalidCCodeText));
            Assert.Same(ccode, _app.Page.BindingContext);
            // Cancelling closes the page, leaving no stored code and no SMS at all.
            _app.Tap(ccode.CancelCommand);
            Assert.IsType<AuthSettingsGroupPage>(_app.Page);
            Assert.True(string.IsNullOrEmpty(StoredCCode()));
            Assert.DoesNotContain(_app.Lines, l => l.Contains("Sms.ComposeAsync"));
        }

        /// <summary>
        /// Captures the shown page before tapping OK and waits until a different page is shown, so
        /// a second C-code page, being a new instance, also ends the wait.
        /// </summary>
        private void EnterCCode(string code)
        {
            _app.WaitUntil(() => _app.Page.BindingContext is CCodePageViewModel, "the C-code page");
            var page = _app.Page;
            var ccode = _app.ViewModel<CCodePageViewModel>();
            _app.Do(() => ccode.CCode = code);
            _app.Tap(ccode.OkCommand);
            _app.WaitUntil(() => _app.Page != page, "the C-code page to close");
        }

        private string StoredCCode()
        {
            // Reads the code through the app's own container on the thread pool and blocks for the
            // result.
            return Task.Run(() => IoC.Container.Resolve<ICcodeService>().GetCcodeAsync()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Signs in afresh, with the seed account unless another is given, and opens Settings, then
        /// Authorization.
        /// </summary>
        private void OpenAuthSettings(string login = AppFixture.SeedLogin, string password = AppFixture.SeedPassword)
        {
            _app.SignIn(login, password);
            _app.OpenSettings();
            _app.OpenCell(Strings.AuthorizedText);
            Assert.IsType<AuthSettingsGroupPage>(_app.Page);
        }

        private JsonNode User(string id)
        {
            // Single throws unless exactly one user has this id.
            return _app.Server.State().List("users").Single(u => (string)u["id"] == id);
        }

        private JsonNode Device(string id)
        {
            // Devices sit inside objects, so all objects' device arrays are flattened before the
            // lookup by id.
            return _app.Server.State().List("objects").SelectMany(o => o["devices"].AsArray()).Single(d => (string)d["id"] == id);
        }
    }
}
