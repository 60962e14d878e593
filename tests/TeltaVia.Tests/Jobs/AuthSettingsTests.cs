using System.Linq;
using System.Text.Json.Nodes;
using AiForms.Renderers;
using Server;
using TeltaVia.Resources;
using TeltaVia.ViewModels.Settings.Auth;
using TeltaVia.Views.Settings.Auth;
using Xunit;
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
        private const string NivaPassword = "password2";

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
            Assert.Equal("+7(999)000-11-22", cells.OfType<LabelCell>().Single(c => !(c is CommandCell) && !(c is PickerCell)).Title);
            _app.Do(() =>
            {
                Cell<EntryCell>(cells, "ФИО").ValueText = "Иван Сидоров";
                Cell<EntryCell>(cells, "E-mail").ValueText = "sidorov@example.com";
                cells.OfType<PickerCell>().Single().SelectedValue(account.TimeZones.Single(z => z.HoursOffset == 5));
            });

            _app.Answer("Да");
            _app.Tap(account.SaveAccountChangesCommand);

            Assert.Equal(new[] { "Изменения сохранены" }, _app.Toasts);
            var user = User("u1");
            Assert.Equal("Иван Сидоров", (string)user["fullName"]);
            Assert.Equal("sidorov@example.com", (string)user["email"]);
            Assert.Equal(5, (long)user["dateTimeOffset"]);
            _app.Do(() => _app.Activity.OnBackPressed());
            Assert.Equal("Иван Сидоров", Cell<CommandCell>(Cells(_app.Page), Strings.AccountSettingsTitle).Description);
        }

        [Fact]
        public void DeviceSimNumberIsChanged()
        {
            OpenAuthSettings(NivaLogin, NivaPassword);
            var phoneCell = Cell<CommandCell>(Cells(_app.Page), Strings.AuthSettingsSectionDevicePhoneNumberText);
            Assert.Equal("79991112266", phoneCell.Description);

            _app.Do(() => phoneCell.SendTapped());
            var change = _app.ViewModel<ChangeDevicePhoneNumberPageViewModel>();
            _app.Do(() => change.PhoneNumber = "+7 999 111-22-77");
            _app.Tap(change.OkCommand);

            Assert.IsType<AuthSettingsGroupPage>(_app.Page);
            Assert.Equal("79991112277", phoneCell.Description);
            Assert.Equal("79991112277", (string)Device("d4")["phoneNumbers"][0]["number"]);
            Assert.Empty(_app.Toasts);
        }

        [Fact]
        public void DeviceLoginPasswordIsChanged()
        {
            OpenAuthSettings();
            _app.Do(() => Cell<CommandCell>(Cells(_app.Page), Strings.AuthSettingsSectionDeviceChangePassText).SendTapped());
            var change = _app.ViewModel<ChangeDeviceLoginAndPassPageViewModel>();
            _app.Do(() =>
            {
                change.OldPassword = "1234";
                change.NewPassword = "9876";
                change.ConfirmNewPassword = "9876";
            });
            _app.Tap(change.OkCommand);

            Assert.IsType<AuthSettingsGroupPage>(_app.Page);
            Assert.Equal(new[] { "Пароль устройства изменён успешно" }, _app.Toasts);
            Assert.Equal("9876", (string)Device("d1")["_password"]);
        }

        private void OpenAuthSettings(string login = AppFixture.SeedLogin, string password = AppFixture.SeedPassword)
        {
            _app.SignIn(login, password);
            _app.OpenSettings();
            _app.OpenCell(Strings.AuthorizedText);
            Assert.IsType<AuthSettingsGroupPage>(_app.Page);
        }

        private JsonNode User(string id)
        {
            return _app.Server.State().List("users").Single(u => (string)u["id"] == id);
        }

        private JsonNode Device(string id)
        {
            return _app.Server.State().List("objects").SelectMany(o => o["devices"].AsArray()).Single(d => (string)d["id"] == id);
        }
    }
}
