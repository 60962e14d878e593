using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Server;
using TeltaVia.Api.Exceptions;
using TeltaVia.Api.Methods;
using TeltaVia.Api.Services;
using TeltaVia.Exceptions;
using TeltaVia.Tests.Jobs;
using TeltaVia.ViewModels.State;
using TeltaVia.Views;
using TeltaVia.Views.State;
using Xamarin.Essentials;
using Xunit;

namespace TeltaVia.Tests.Api
{
    /// <summary>
    /// 001's ApiClient as the started app joins it, against the server stand-in: what it does with 401, 412, server
    /// errors and no connection.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ApiClientTests
    {
        private readonly AppFixture _app;

        public ApiClientTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Resolved from the app's container on each access and cast to HttpClientBase to reach
        /// Token and BaseUrl; the cast throws if another type is registered.
        /// </summary>
        private static HttpClientBase Client => (HttpClientBase)IoC.Container.Resolve<IHttpClientBase>();

        [Fact]
        public async Task ExpiredSessionSignsInAgainSilentlyAndTheCallIsRepeated()
        {
            _app.SignIn(rememberPassword: true);
            var token = Client.Token;
            _app.Server.State().ExpireTokens();

            // WaitAsync bounds the call to 20 seconds, so a call that never ends fails the test
            // with a TimeoutException instead of hanging it.
            var objects = await new GetExtendedObjectsMethod(Client).ExecuteAsync(
                new GetExtendedObjectsMethod.Request(), CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(20));

            Assert.Contains(objects, o => o.Name == "Лада Веста");
            // A token different from the one held before the call shows that a new sign-in took
            // place; no LoginPage on the stack shows that the user was not asked.
            Assert.NotEqual(token, Client.Token);
            Assert.DoesNotContain(_app.Stack, p => p is LoginPage);
        }

        [Fact]
        public async Task RequiredActionOpensItsPageAndTheCallEndsWithTheAction()
        {
            _app.SignIn();

            var error = await Assert.ThrowsAsync<UserRequiredActionException>(() => new GetDeviceStateMethod(Client)
                .ExecuteAsync(new GetDeviceStateMethod.Request { DeviceId = "d3" }, CancellationToken.None));

            Assert.Equal("EnterSms", error.UserActionModel.Type);
            // Lets queued main-thread work, such as opening the action page, finish before the
            // page is checked.
            _app.WaitIdle();
            Assert.IsType<HandleUserActionPage>(_app.Page);
            Assert.True(_app.ViewModel<HandleUserActionPageViewModel>().IsCodeRequired);
        }

        [Fact]
        public async Task ServerErrorIsTriedThreeTimesMoreThenTheLoginShowsIt()
        {
            var login = _app.FirstRun();
            var requests = 0;
            // Port 0 lets the system choose a free port, and clearing the providers keeps this
            // server's log out of the test output.
            var builder = WebApplication.CreateBuilder(new[] { "--urls", "http://127.0.0.1:0" });
            builder.Logging.ClearProviders();
            await using var failing = builder.Build();
            // Every request is answered with 500 and counted; Interlocked is used because the
            // server may handle requests on different threads.
            failing.Run(http =>
            {
                Interlocked.Increment(ref requests);
                http.Response.StatusCode = 500;
                return Task.CompletedTask;
            });
            await failing.StartAsync();
            var server = Client.BaseUrl;
            // The real address is read from the started server, because port 0 gets its number
            // only at start.
            Client.BaseUrl = failing.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            try
            {
                // The seeded account's credentials, so only the 500 answers keep the sign-in from
                // succeeding.
                _app.Do(() => { login.Username = "+" + AppFixture.SeedLogin; login.Password = AppFixture.SeedPassword; });
                _app.Tap(login.LoginCommand);
            }
            finally
            {
                Client.BaseUrl = server;
            }

            // Four requests: the first try and three retries.
            Assert.Equal(4, requests);
            Assert.Equal("Ошибка сервера (503)", login.ErrorMessage);
            Assert.IsType<LoginPage>(_app.Page);
        }

        [Fact]
        public async Task NoConnectionEndsTheCallWithNoInternetConnectionException()
        {
            _app.FirstRun();
            _app.Do(() => StandIn.NetworkAccess = NetworkAccess.None);
            try
            {
                await Assert.ThrowsAsync<NoInternetConnectionException>(() => new AuthenticateUserMethod(Client).ExecuteAsync(
                    new AuthenticateUserMethod.Request { Username = AppFixture.SeedLogin, Password = AppFixture.SeedPassword },
                    CancellationToken.None));
            }
            finally
            {
                // Restored in finally so the tests after this one have a connection again.
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
        }
    }
}
