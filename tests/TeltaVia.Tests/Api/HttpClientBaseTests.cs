/*
 * Exercises HttpClientBase against the in-process server that ApiServerFixture starts once for the
 * whole class through IClassFixture. Each test builds its own client pointed at the fixture's Url,
 * so a Token set in one test stays in that test, while the server's state persists across the
 * class. The tests drive the client only through the API method classes, checking that an error
 * status becomes an ApiException, that a session token gates authenticated calls, that enums and
 * dates survive JSON bodies and query strings, and that a request nobody answers ends in a
 * TimeoutException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Exceptions;
using TeltaVia.Api.Methods;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared;
using TeltaVia.Api.Shared.Settings;
using Xunit;

namespace TeltaVia.Tests.Api
{
    /// <summary>
    /// The transport rules every job rests on, against the server stand-in.
    /// </summary>
    public class HttpClientBaseTests : IClassFixture<ApiServerFixture>
    {
        /// <summary>
        /// xUnit creates this fixture once per class, calls InitializeAsync before the first test
        /// and DisposeAsync after the last, so data written by one test, such as the timers below,
        /// is still there for the next.
        /// </summary>
        private readonly ApiServerFixture _server;

        public HttpClientBaseTests(ApiServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// A failed login answers 400, and the client must raise ApiException carrying the status,
        /// the values from the error body and a Message built from them; with a single value, the
        /// Message is that value as is.
        /// </summary>
        [Fact]
        public async Task ErrorStatusBecomesApiExceptionWithTheServersTexts()
        {
            var client = new HttpClientBase { BaseUrl = _server.Url };

            var error = await Assert.ThrowsAsync<ApiException>(() => new AuthenticateUserMethod(client).ExecuteAsync(
                new AuthenticateUserMethod.Request { Username = "79990001122", Password = "wrong" }, CancellationToken.None));

            Assert.Equal(HttpStatusCode.BadRequest, error.StatusCode);
            Assert.Equal(new[] { "Неверный логин или пароль" }, error.ApiError.Values);
            Assert.Equal("Неверный логин или пароль", error.Message);
        }

        [Fact]
        public async Task AuthenticatedCallsCarryTheSessionToken()
        {
            var client = new HttpClientBase { BaseUrl = _server.Url };
            var getState = new GetDeviceStateMethod(client);
            var request = new GetDeviceStateMethod.Request { DeviceId = "d1" };

            // No Token is set yet, so the same request is refused with 401; this shows that the
            // later success comes from the token and not from the request.
            var refused = await Assert.ThrowsAsync<ApiException>(() => getState.ExecuteAsync(request, CancellationToken.None));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

            var login = await new AuthenticateUserMethod(client).ExecuteAsync(
                new AuthenticateUserMethod.Request { Username = "demo", Password = "password1" }, CancellationToken.None);
            // getState was built earlier on the same client, so it uses the token without being
            // rebuilt.
            client.Token = login.Token;
            var state = await getState.ExecuteAsync(request, CancellationToken.None);

            Assert.Equal("u1", login.User.Id);
            Assert.True(state.MainStates["online"]);
            Assert.Equal("42", state.AdditionalStates["fuel"].Value);
        }

        [Fact]
        public async Task ValuesKeepTheirMeaningThroughJsonBodiesAndQueries()
        {
            var client = new HttpClientBase { BaseUrl = _server.Url };
            // The seed account's digits-only login yields the token that both calls below need.
            client.Token = (await new AuthenticateUserMethod(client).ExecuteAsync(
                new AuthenticateUserMethod.Request { Username = "79990001122", Password = "password1" }, CancellationToken.None)).Token;

            // A JSON body with enums, read back through a query.
            await new SendSettingsTimerMethod(client).ExecuteAsync(new SendSettingsTimerMethod.Request
            {
                DeviceId = "d1",
                Timers = new List<SettingsTimer>
                {
                    new SettingsTimer
                    {
                        // Each field gets a distinct value, so the tuple comparison below catches
                        // a swapped or lost field after the JSON body and the query-string GET.
                        DayOfWeek = 3, Hours = 6, Minutes = 45, Period = SettingsTimerPeriodType.EveryWeek,
                        Type = SettingsTimerType.Temperature
                    }
                }
            }, CancellationToken.None);
            var timer = Assert.Single(await new GetSettingsTimerMethod(client).ExecuteAsync(
                new GetSettingsTimerMethod.Request { DeviceId = "d1" }, CancellationToken.None));
            // Period and Type come back nullable; .Value throws if the answer dropped an enum,
            // rather than letting the comparison pass.
            Assert.Equal((3, 6, 45, SettingsTimerPeriodType.EveryWeek, SettingsTimerType.Temperature),
                (timer.DayOfWeek, timer.Hours, timer.Minutes, timer.Period.Value, timer.Type.Value));

            // Dates in a query select the day; dates and enums in the answer come back typed.
            var events = await new GetEventsMethod(client).ExecuteAsync(new GetEventsMethod.Request
            {
                DeviceId = "d1", From = DateTime.Today, To = DateTime.Today.AddDays(1)
            }, CancellationToken.None);
            // From and To span today's midnight to the next midnight; event "102" must read back
            // as 08:05 today, so DeviceTime has to be parsed into a DateTime comparable with
            // DateTime.Today.
            Assert.Contains(events, e => e.Id == "102" && e.DeviceTime == DateTime.Today.AddHours(8).AddMinutes(5)
                                         && e.Group == EventGroup.Command && e.Coordinate.Latitude > 55);
            // Every event must fall on today, which proves the dates in the query really restrict
            // the result.
            Assert.All(events, e => Assert.Equal(DateTime.Today, e.DeviceTime.Date));
        }

        [Fact]
        public async Task AnUnansweredRequestTimesOutInsteadOfLookingCancelled()
        {
            // Port 0 lets the OS pick a free port; the listener is started but never accepts or
            // answers, so the HTTP request hangs until the client's Timeout.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var client = new HttpClientBase
                {
                    BaseUrl = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/",
                    Timeout = TimeSpan.FromMilliseconds(300)
                };

                // The token is CancellationToken.None, so the expiring 300 ms timeout must surface
                // as TimeoutException, not as the TaskCanceledException that HttpClient raises on
                // its own timeout.
                await Assert.ThrowsAsync<TimeoutException>(() => new GetDeviceStateMethod(client).ExecuteAsync(
                    new GetDeviceStateMethod.Request { DeviceId = "d1" }, CancellationToken.None));
            }
            finally
            {
                // Stopping in finally frees the port even when the assertion fails.
                silent.Stop();
            }
        }
    }
}
