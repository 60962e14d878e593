using System;
using System.Linq;
using System.Text.Json.Nodes;
using Server;
using TeltaVia.Models.SimCard;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.SimCard;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.SimCard;
using TeltaVia.Views.Tooltip;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// SIM-card services (J40-J43): the list from the menu or the update page, the OSAGO page, prolonging SIM cards
    /// for a year, and roaming and freeze orders with their date checks. The seed's two SIM cards sit in the car's
    /// alarm (79991112233, tariff running) and its beacon (79991112244, tariff run out), both of "Лада Веста".
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SimCardTests
    {
        /// <summary>
        /// Both numbers belong to SIM cards in the seed. The first one's tariff is still running,
        /// and the second one's has run out.
        /// </summary>
        private const string CarSim = "79991112233";
        private const string BeaconSim = "79991112244";

        private readonly AppFixture _app;

        public SimCardTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void UpdatePageLeadsToTheServicesAndOsagoShowsTheServicesContentForTheUser()
        {
            StartHome(_app, redirectToServices: true);

            var services = _app.ViewModel<SimCardServicesPageViewModel>();
            Assert.True(services.HasAvailableServices);
            // The services come from the server in this order, and `Service` finds them by type.
            Assert.Equal(new[] { "roaming", "freeze", "prolongation", "osago" }, services.SimCardServices.Select(s => s.ServiceType));

            _app.Tap(services.GoToSimCardServiceCommand, Service(services, "osago"));
            var osago = Assert.IsType<OsagoPage>(_app.Page);
            Assert.Equal("ОСАГО", _app.ViewModel<OsagoPageViewModel>().Title);
            // The OSAGO page holds a single web view. Its HTML carries the signed-in user's id.
            var web = Assert.IsType<WebView>(Assert.Single(((Grid)osago.Content).Children));
            Assert.Contains("<div id=\"osago\" data-user=\"u1\">ОСАГО</div>", ((HtmlWebViewSource)web.Source).Html);
        }

        [Fact]
        public void OpenedOfflineTheServicesAndOrdersShowTheErrorAndAPullOnceOnlineLoadsThem()
        {
            StartHome(_app);
            var menu = (MainMenuViewModel)App.Current.MainMenu.BindingContext;
            try
            {
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.None);
                // The services page is opened offline. It shows the no-internet toast and leaves
                // its list null, not empty.
                _app.Tap(menu.SelectItemCommand, menu.Items.Single(i => i.Id == "SimCardServicesId"));
                var services = _app.ViewModel<SimCardServicesPageViewModel>();
                Assert.Equal(new[] { "Нет доступа в Интернет." }, _app.ToastsSinceSignIn());
                Assert.Null(services.SimCardServices);
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.Internet);
                _app.Pull();
                // A pull with the network back loads all four services into the same view model.
                Assert.Equal(4, services.SimCardServices.Count);

                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.None);
                _app.Tap(services.GoToSimCardServiceCommand, Service(services, "roaming"));
                var orders = _app.ViewModel<SimCardOrdersPageViewModel>();
                // The second no-internet toast comes from the orders page and is added to the
                // first one.
                Assert.Equal(new[] { "Нет доступа в Интернет.", "Нет доступа в Интернет." }, _app.ToastsSinceSignIn());
                Assert.Null(orders.SimCardOrders);
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.Internet);
                _app.Pull();
                // The roaming orders list holds a single order, for the car's SIM.
                Assert.Equal(CarSim, Assert.Single(orders.SimCardOrders).Number);
            }
            finally
            {
                _app.Do(() => StandIn.NetworkAccess = NetworkAccess.Internet);
            }
        }

        [Fact]
        public void ProlongingSimCardsSendsOneOrderEachAndOpensThePaymentPage()
        {
            var services = OpenServices();
            _app.Tap(services.GoToSimCardServiceCommand, Service(services, "prolongation"));
            var page = _app.ViewModel<ProlongationPageViewModel>();
            var group = Assert.Single(page.SimCardDataGroupCollection);
            Assert.Equal("Лада Веста", group.ExtendedObject.Name);
            Assert.Equal(new[] { CarSim, BeaconSim }, group.Select(c => c.Number));
            // Prolongation stays disabled until at least one SIM card is selected.
            Assert.False(page.ProlongationCommand.CanExecute(null));

            _app.Do(() => group.ForEach(c => c.IsSelected = true));
            var ordersBefore = Orders().Count;
            try
            {
                // Offline, tapping prolong shows an alert and creates no order on the server.
                StandIn.NetworkAccess = NetworkAccess.None;
                _app.Tap(page.ProlongationCommand);
                Assert.Contains(_app.Lines, l => l.StartsWith("[alert] Внимание: Нет подключения к Интернету"));
                Assert.Equal(ordersBefore, Orders().Count);
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }

            // Browser requests from earlier steps are counted, so that only the payment page
            // opened by this tap is picked out.
            var opened = StandIn.Requests.Count(r => r.Api == "Browser.OpenAsync");
            _app.Tap(page.ProlongationCommand);

            var sent = Orders().Where(o => (string)o["serviceType"] == "prolongation").ToList();
            Assert.Equal(2, sent.Count);
            var payment = StandIn.Requests.Where(r => r.Api == "Browser.OpenAsync").Skip(opened).Single();
            // One payment page covers both orders: its address ends with their ids joined by
            // commas.
            Assert.EndsWith("/payments/" + string.Join(",", sent.Select(o => (string)o["id"])), payment.Argument.ToString());
            // A running tariff goes on from its end; one run out starts anew today. Either way for a year.
            var car = sent.Single(o => (string)o["number"] == CarSim);
            // The car's tariff is still running, so the new period starts at its current finish
            // date.
            Assert.Equal(group[0].FinishDate, (long)car["startServiceDate"]);
            var beacon = sent.Single(o => (string)o["number"] == BeaconSim);
            // The beacon's tariff has run out, so its period starts now, within the last five
            // minutes.
            Assert.InRange((long)beacon["startServiceDate"], DateTimeOffset.UtcNow.AddMinutes(-5).ToUnixTimeSeconds(), DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            foreach (var order in new[] { car, beacon })
                Assert.InRange((long)order["endServiceDate"] - (long)order["startServiceDate"], 365 * 86400 - 3600, 366 * 86400 + 3600);
        }

        [Fact]
        public void RoamingOrderWithItsEstimateGoesToPaymentAndJoinsTheOrders()
        {
            var services = OpenServices();
            _app.Tap(services.GoToSimCardServiceCommand, Service(services, "roaming"));
            var orders = _app.ViewModel<SimCardOrdersPageViewModel>();
            var existing = Assert.Single(orders.SimCardOrders);
            Assert.Equal(CarSim, existing.Number);
            Assert.Equal("Лада Веста", existing.ObjectName);

            _app.Tap(orders.GoToNewOrderPageCommand);
            var order = _app.ViewModel<SimCardNewOrderPageViewModel>();
            // No SIM card is chosen yet, so the prompt shows in place of the object name.
            Assert.Equal("Выберите SIM-карту", order.SelectedObjectName);
            _app.Tap(order.SelectSimCardCommand);
            var list = (ListView)_app.Page.FindByName("ListView");
            _app.Do(() => list.NotifyRowTapped(0, 0, null));
            _app.Tap(_app.ViewModel<SimCardSelectionPageViewModel>().OkCommand);
            Assert.Same(order, _app.ViewModel<SimCardNewOrderPageViewModel>());
            Assert.Equal("Лада Веста", order.SelectedObjectName);
            Assert.Equal(CarSim, order.SelectedSimCardNumber);

            // Dates: the end must come after the start.
            Assert.False(order.SendSimCardOrderCommand.CanExecute(null));
            // An end before the start keeps sending disabled and hides the roaming estimate.
            _app.Do(() => order.EndServiceDate = order.StartServiceDate.AddDays(-1));
            Assert.False(order.SendSimCardOrderCommand.CanExecute(null));
            Assert.False(order.ShowRoamingEstimation);
            _app.Do(() => order.EndServiceDate = order.StartServiceDate.AddDays(2));
            Assert.True(order.ShowRoamingEstimation);
            // An end two days after the start counts three days, the start day included, so the
            // price is 3 × 150.
            Assert.Equal(3 * 150, order.RoamingPrice);
            Assert.Equal("Стоимость роуминга за период", order.RoamingPriceText);
            Assert.Equal("Роуминг оплачивается заранее", order.RoamingWarning);

            var opened = StandIn.Requests.Count(r => r.Api == "Browser.OpenAsync");
            _app.Tap(order.SendSimCardOrderCommand);
            // Sending returns to the orders page. Waiting for idle lets the reloaded list settle
            // before it is read.
            _app.WaitUntil(() => _app.Page is SimCardOrdersPage, "the orders page after sending");
            _app.WaitIdle();

            var sent = Orders().Single(o => (string)o["serviceType"] == "roaming" && (string)o["id"] != existing.Id);
            Assert.Equal(CarSim, (string)sent["number"]);
            // The dates are stored as Unix seconds of the dates that were picked.
            Assert.Equal(new DateTimeOffset(order.StartServiceDate).ToUnixTimeSeconds(), (long)sent["startServiceDate"]);
            Assert.Equal(new DateTimeOffset(order.EndServiceDate).ToUnixTimeSeconds(), (long)sent["endServiceDate"]);
            var payment = StandIn.Requests.Where(r => r.Api == "Browser.OpenAsync").Skip(opened).Single();
            Assert.EndsWith("/payments/" + (string)sent["id"], payment.Argument.ToString());
            // Ordering by "not the existing id" puts the existing order first, because false sorts
            // before true. The comparison therefore does not depend on the list's own order.
            Assert.Equal(new[] { existing.Id, (string)sent["id"] }, orders.SimCardOrders.Select(o => o.Id).OrderBy(id => id != existing.Id));
        }

        [Fact]
        public void FreezeOrderKeepsToItsLimitInDaysAndIsSentWithoutPayment()
        {
            var services = OpenServices();
            _app.Tap(services.GoToSimCardServiceCommand, Service(services, "freeze"));
            var orders = _app.ViewModel<SimCardOrdersPageViewModel>();
            Assert.Equal(BeaconSim, Assert.Single(orders.SimCardOrders).Number);

            _app.Tap(orders.GoToNewOrderPageCommand);
            var order = _app.ViewModel<SimCardNewOrderPageViewModel>();
            _app.Tap(order.SelectSimCardCommand);
            // The user ticks the beacon's SIM card, the second in its object's group.
            var selection = _app.ViewModel<SimCardSelectionPageViewModel>();
            var cards = selection.SimCardDataGroupCollection.Single();
            // Here the SIM card is chosen by ticking it in the selection's group, not by tapping a
            // row.
            _app.Do(() => cards.Single(c => c.Number == BeaconSim).IsSelected = true);
            _app.Tap(selection.OkCommand);
            Assert.Equal(BeaconSim, order.SelectedSimCardNumber);

            // Ninety-one days goes past the 90-day limit, which shows the warning and disables
            // sending. Exactly 90 days is allowed.
            _app.Do(() => order.EndServiceDate = order.StartServiceDate.AddDays(91));
            Assert.True(order.ShowFreezeWarning);
            Assert.Equal(90, order.FreezeLimitInDays);
            Assert.False(order.SendSimCardOrderCommand.CanExecute(null));
            _app.Do(() => order.EndServiceDate = order.StartServiceDate.AddDays(90));
            Assert.False(order.ShowFreezeWarning);
            Assert.False(order.ShowRoamingEstimation);

            // The request and toast counts are taken before sending, so the checks below see only
            // what this order caused.
            var requests = StandIn.Requests.Count;
            var toasts = _app.Toasts.Count;
            _app.Tap(order.SendSimCardOrderCommand);
            _app.WaitUntil(() => _app.Page is SimCardOrdersPage, "the orders page after sending");
            _app.WaitIdle();

            var sent = Orders().Where(o => (string)o["serviceType"] == "freeze").Last();
            Assert.Equal(BeaconSim, (string)sent["number"]);
            // The freeze saved on the server spans 90 days, within an hour's margin.
            Assert.InRange((long)sent["endServiceDate"] - (long)sent["startServiceDate"], 90 * 86400 - 3600, 90 * 86400 + 3600);
            // A freeze opens no payment page.
            Assert.DoesNotContain(StandIn.Requests.Skip(requests), r => r.Api == "Browser.OpenAsync");
            Assert.Equal(2, orders.SimCardOrders.Count);
            // No toast was raised, so the freeze was sent without an error.
            Assert.Equal(toasts, _app.Toasts.Count);
        }

        /// <summary>
        /// A first run signed in with the seed account, on the home page with the first-use pages closed; or, with
        /// redirectToServices, on the SIM services that "what's new" leads to.
        /// </summary>
        internal static void StartHome(AppFixture app, bool redirectToServices = false)
        {
            // Without the redirect, `SignIn` alone reaches the home page with the first-use pages
            // closed.
            if (!redirectToServices)
            {
                app.SignIn();
                return;
            }

            // `FirstRun` and `Login` keep the hints open. Closing the state hint leads to the
            // "what's new" page, whose redirect opens the SIM services.
            app.FirstRun();
            app.Login();
            app.WaitUntil(() => app.Page is TooltipStatePage, "the state hint");
            app.Tap(app.ViewModel<TooltipStatePageViewModel>().TooltipOkCommand);
            app.WaitUntil(() => app.Page is UpdatePage, "what's new");
            app.Tap(app.ViewModel<UpdatePageViewModel>().RedirectOsagoCommand);
        }

        /// <summary>The services page, from the menu.</summary>
        private SimCardServicesPageViewModel OpenServices()
        {
            StartHome(_app);
            var menu = (MainMenuViewModel)App.Current.MainMenu.BindingContext;
            _app.Tap(menu.SelectItemCommand, menu.Items.Single(i => i.Id == "SimCardServicesId"));
            return _app.ViewModel<SimCardServicesPageViewModel>();
        }

        private static SimCardService Service(SimCardServicesPageViewModel services, string type)
        {
            // Throws when the list has no service of this type, or more than one.
            return services.SimCardServices.Single(s => s.ServiceType == type);
        }

        private System.Collections.Generic.List<JsonNode> Orders()
        {
            // The server's orders are copied into a list, so counts taken before and after an
            // action can be compared.
            return _app.Server.State().Data["simCardOrders"].AsArray().ToList();
        }
    }
}
