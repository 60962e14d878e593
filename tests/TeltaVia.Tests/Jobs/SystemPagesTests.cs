/*
 * Checks the about page, the page for an action the server demands, the what's-new page and the
 * first-use hint pages by driving the app through the shared AppFixture and reading page view
 * models and the server's JSON state. Each test first signs in or starts fresh, because all tests
 * share one fixture through the xUnit collection. The user-action tests go through
 * ChooseTheMotorbike, which sets the device's pending action on the server, opens its page and
 * captures console output. They then end with AssertCompletedWithPassword. The restart checks call
 * Start(fresh: false) and read the fixture's Lines to confirm that pages already closed do not
 * come back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Server;
using TeltaVia.Resources;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.State;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.SimCard;
using TeltaVia.Views.State;
using TeltaVia.Views.Tooltip;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// About (J45), the action the server requires (J47), "what's new" (J48) and the first-use hints (J49).
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SystemPagesTests
    {
        private readonly AppFixture _app;

        public SystemPagesTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Walks the logical tree depth first, yielding each child and then that child's own
        /// descendants; the element passed in is not included. The track-list test uses it to find
        /// a button inside the map tab.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        [Fact]
        public void AboutShowsTheVersionOpensTheContactLinksAndMailsTheSessionLog()
        {
            _app.SignIn();
            // The car's alarm is removed from the account elsewhere: the next poll of its state fails.
            lock (_app.Server.State())
                _app.Server.State().Data["objects"][0]["devices"].AsArray().RemoveAt(0);
            // Waiting for the toast makes sure the failure has happened, and so been logged,
            // before the log is mailed; the two log assertions at the end depend on it.
            _app.WaitUntil(() => _app.Toasts.Contains("Устройство не найдено"), "the failed poll");

            _app.Choose("AboutId");

            var about = _app.ViewModel<AboutPageViewModel>();
            // The expected text joins the version and the build with two spaces between them.
            Assert.Equal($"Версия: {VersionTracking.CurrentVersion}  Сборка: {VersionTracking.CurrentBuild}", about.AppVersion);
            Assert.Equal(AppSettings.CopyrightAndSupport, about.CopyrightAndSupport);
            // With CanOpenAsync answering true, the VK link is opened as an app URI through
            // Launcher.OpenAsync, while the YouTube link goes to Browser.OpenAsync.
            StandIn.Answer("Launcher.CanOpenAsync", true);   // the VK app is installed
            _app.Tap(about.GotoVkCommand);
            _app.Tap(about.GotoYoutubeCommand);
            // Last picks the most recent request of that API, so earlier tests' requests do not
            // matter.
            Assert.Equal("vk://vk.com/vendor_page", StandIn.Requests.Last(r => r.Api == "Launcher.OpenAsync").Argument.ToString());
            Assert.Equal(new Uri("https://www.youtube.com/user/vendorchannel"), StandIn.Requests.Last(r => r.Api == "Browser.OpenAsync").Argument);

            _app.Tap(about.SendViaEmailCommand);
            // The mail is read from the argument of the last Email.ComposeAsync request; its
            // subject carries the signed-in login in brackets.
            var mail = (EmailMessage)StandIn.Requests.Last(r => r.Api == "Email.ComposeAsync").Argument;
            Assert.Equal(new[] { "support@vendor.example" }, mail.To);
            Assert.Equal("Vendor session log [" + AppFixture.SeedLogin + "]", mail.Subject);
            var log = File.ReadAllText(mail.Attachments.Single().FullPath);
            Assert.Contains("App started", log);
            // The failure's message and its exception, each an entry of the log.
            Assert.Matches(@"\tError\t[^\t]*\tУстройство не найдено\r?\n", log);
            Assert.Matches(@"\tError\t[^\t]*\tTeltaVia\.Api\.Exceptions\.ApiException: Устройство не найдено", log);
        }

        /// <summary>
        /// Flattens the devices of every object and takes the one whose id is d3; Single throws if
        /// there is none or more than one. It is read again on each use, so it always reflects the
        /// server's current state.
        /// </summary>
        private JsonObject MotorbikeDevice => _app.Server.State().Data["objects"].AsArray()
            .SelectMany(o => o["devices"].AsArray()).OfType<JsonObject>().Single(d => (string)d["id"] == "d3");

        /// <summary>
        /// Signs in and chooses the motorbike's device, whose account waits for the action (the seed's: an SMS code);
        /// gives the page that opens and what the server printed meanwhile.
        /// </summary>
        private (HandleUserActionPageViewModel Page, string Printed) ChooseTheMotorbike(string actionType = null)
        {
            _app.SignIn();
            // With no action type, the seed's pending action on the account is left as it is.
            if (actionType != null)
            {
                lock (_app.Server.State())
                    MotorbikeDevice["_userAction"] = new JsonObject { ["type"] = actionType, ["message"] = "Подтвердите доступ" };
            }

            _app.Choose("CarsId");
            var objects = _app.ViewModel<ObservableObjectsPageViewModel>();
            // Console output is captured only while the device is chosen, because the server
            // prints codes such as the captcha's value there.
            var printed = new StringWriter();
            var console = Console.Out;
            Console.SetOut(printed);
            try
            {
                _app.Tap(objects.SelectDeviceCommand, objects.ObjectOrDevices.Single(o => o.DeviceId == "d3"));
                _app.WaitUntil(() => _app.Page is HandleUserActionPage, "the action the server asks for");
            }
            finally
            {
                // Restored in finally, so a wait that times out does not leave Console redirected
                // for the next tests.
                Console.SetOut(console);
            }

            return (_app.ViewModel<HandleUserActionPageViewModel>(), printed.ToString());
        }

        /// <summary>Back on the home page, the server holds the new password and no action; the state shows.</summary>
        private void AssertCompletedWithPassword(string password)
        {
            // Only the home page is left on the stack, so the action page has been closed.
            Assert.Equal(new[] { typeof(HomePage) }, _app.Stack.Select(p => p.GetType()));
            Assert.Equal(password, (string)MotorbikeDevice["_password"]);
            Assert.Null(MotorbikeDevice["_userAction"]);
            var state = _app.ViewModel<StatePageViewModel>();
            // The state page must show the motorbike's name and a non-null state, which shows the
            // device can be used after the action.
            _app.WaitUntil(() => state.VehicleName == "Мотоцикл" && state.DeviceState != null, "the state of the motorbike");
        }

        [Fact]
        public void ServerRequiredSmsCodeOpensItsPageAndTheNewDevicePasswordWithTheCodeCompletesIt()
        {
            var action = ChooseTheMotorbike().Page;
            Assert.True(action.IsCodeRequired);
            Assert.False(action.IsCapchaRequired);
            Assert.Contains("Пароль устройства изменён. Введите новый пароль и код из СМС", _app.Toasts);

            _app.Do(() => action.Password = "9999");
            _app.Tap(action.OkCommand);
            // The first OK, sent without a code, is refused with a toast asking for the SMS code.
            Assert.Equal("Введите код из смс", _app.Toasts.Last());
            // The code is the one the server last sent to the seed login.
            _app.Do(() => action.SMSCode = _app.Server.State().LastSmsCode[AppFixture.SeedLogin]);
            _app.Tap(action.OkCommand);

            AssertCompletedWithPassword("9999");
        }

        [Fact]
        public void ServerRequiredCaptchaIsAnsweredWithTheCodeOfItsPicture()
        {
            var (action, printed) = ChooseTheMotorbike("EnterCapcha");
            Assert.True(action.IsCapchaRequired);
            Assert.False(action.IsCodeRequired);
            // Takes the id between "captcha/" and "?rnd="; for example, ".../captcha/ab12?rnd=7"
            // gives "ab12".
            var captchaId = Regex.Match(action.CapchaUri, @"captcha/(\w+)\?rnd=").Groups[1].Value;

            _app.Do(() =>
            {
                action.Password = "8888";
                // Finds the server's printed line "[CAPTCHA] <id>: <digits>" for that id; with no
                // match, Groups[1] is empty and OK is sent with an empty code.
                action.CapchaCode = Regex.Match(printed, @"\[CAPTCHA\] " + captchaId + @": (\d+)").Groups[1].Value;
            });
            _app.Tap(action.OkCommand);

            AssertCompletedWithPassword("8888");
        }

        [Fact]
        public void ServerRequiredPasswordChangeAsksForThePasswordOnly()
        {
            var action = ChooseTheMotorbike("ChangePassword").Page;
            // A ChangePassword action shows neither the captcha field nor the SMS code field.
            Assert.False(action.IsCapchaRequired || action.IsCodeRequired);

            _app.Do(() => action.Password = "7777");
            _app.Tap(action.OkCommand);

            AssertCompletedWithPassword("7777");
        }

        [Fact]
        public void WhatsNewComesAfterTheStateHintOfANewVersionOnlyAndLeadsToTheServices()
        {
            _app.FirstRun();
            _app.Login();
            // On first run, the state hint comes first, and what's new opens only after it is
            // closed.
            _app.WaitUntil(() => _app.Page is TooltipStatePage, "the state hint");
            _app.Tap(_app.ViewModel<TooltipStatePageViewModel>().TooltipOkCommand);

            _app.WaitUntil(() => _app.Page is UpdatePage, "what's new");
            var update = _app.ViewModel<UpdatePageViewModel>();
            Assert.Equal("ОСАГО", update.TextHeaderUpdate);
            // The OSAGO redirect opens the SIM-card services page and removes what's new from the
            // stack, so going back does not return to it.
            _app.Tap(update.RedirectOsagoCommand);
            Assert.IsType<SimCardServicesPage>(_app.Page);
            Assert.DoesNotContain(_app.Stack, p => p is UpdatePage);

            // Restarting without a fresh start keeps what the app stored; Lines must then show no
            // UpdatePage visit.
            _app.Start(fresh: false);
            _app.WaitUntil(() => _app.Page is StateView, "the State tab");
            _app.CloseFirstUsePages();
            Assert.DoesNotContain("[page] UpdatePage", _app.Lines);
        }

        [Fact]
        public void FirstUseHintsShowOnceOnTheLoginStateControlEventsAndTrackPages()
        {
            var login = _app.FirstRun();
            // On first run, the login page shows its hint until its OK is tapped.
            Assert.True(login.IsTooltipVisible);
            _app.Tap(login.TooltipOkCommand);
            Assert.False(login.IsTooltipVisible);
            _app.Login();
            _app.WaitUntil(() => _app.Page is TooltipStatePage, "the state hint");
            _app.CloseFirstUsePages();

            var home = App.Current.HomePage;
            // Children 0, 1 and 3 of the home tabs are the tabs whose hints are the control,
            // events and map track-list pages.
            _app.Do(() => home.CurrentPage = home.Children[0]);
            _app.WaitUntil(() => _app.Page is TooltipControlPage, "the control hint");
            _app.Tap(_app.ViewModel<TooltipControlPageViewModel>().TooltipOkCommand);
            _app.Do(() => home.CurrentPage = home.Children[1]);
            _app.WaitUntil(() => _app.Page is TooltipEventsPage, "the events hint");
            _app.Tap(_app.ViewModel<TooltipEventsPageViewModel>().TooltipOkCommand);
            _app.Do(() => home.CurrentPage = home.Children[3]);
            // The track-list button is found inside the map tab by its text, and SendClicked
            // clicks it as a tap would.
            var trackList = Descendants(home.Children[3]).OfType<ToggleButton>().Single(b => b.Text == Strings.MapMenuTrackListTitle);
            _app.Do(() => ((IButtonController)trackList).SendClicked());
            _app.WaitUntil(() => _app.Page is TooltipTrackListPage, "the track list hint");
            _app.Tap(_app.ViewModel<TooltipTrackListPageViewModel>().TooltipOkCommand);
            // Closing the last hint returns to the map view.
            Assert.IsType<Views.Maps.MapView>(_app.Page);

            // After the restart the same tabs are visited again; Lines must then hold no Tooltip
            // page, and the login page's hint stays hidden after logout.
            _app.Start(fresh: false);
            home = App.Current.HomePage;
            _app.WaitUntil(() => _app.Page is StateView, "the State tab");
            _app.Do(() => home.CurrentPage = home.Children[0]);
            _app.Do(() => home.CurrentPage = home.Children[1]);
            _app.CloseFirstUsePages();
            _app.Answer("OK");
            _app.Choose("LogoutId");
            Assert.False(_app.ViewModel<LoginPageViewModel>().IsTooltipVisible);
            Assert.DoesNotContain(_app.Lines, l => l.StartsWith("[page] Tooltip"));
        }
    }
}
