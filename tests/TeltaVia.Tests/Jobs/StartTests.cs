using System.Linq;
using TeltaVia.ViewModels.State;
using TeltaVia.Views;
using TeltaVia.Views.State;
using Xunit;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// The start: the launcher icon opens the app, a first run asks to sign in, the seed account lands on the home
    /// page's State tab with its device's state.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void FirstRunShowsLoginAndTheSeedAccountOpensTheStateOfItsDevice()
        {
            _app.Start();
            Assert.IsType<LoginPage>(_app.Page);

            _app.Login();

            _app.WaitUntil(() => _app.Page is StateView, "the State tab");
            Assert.Same(_app.Page, Assert.IsType<HomePage>(_app.Page.Parent).CurrentPage);
            var state = _app.ViewModel<StatePageViewModel>();
            _app.WaitUntil(() => state.DeviceState != null, "the device's state");
            Assert.Equal("Лада Веста", state.VehicleName);
            Assert.True(state.DeviceState.IsOnline);
            Assert.Equal("42л", state.DeviceState.ParameterStates.Single(p => p.Key == "fuel").Value);
        }
    }
}
