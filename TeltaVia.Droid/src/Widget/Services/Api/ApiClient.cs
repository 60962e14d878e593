/*
 * Sends the widget's API requests through the shared base transport, adding a connectivity check,
 * retries on server errors and one re-login after a 401. With no internet a request fails at once.
 * Otherwise the base protected send runs under a retry policy that is built lazily, and any
 * failure other than cancellation is rewrapped as a 503 ApiException. A success body is
 * deserialized. On a 401 the client logs in again with the stored username and password, stores
 * the new token and repeats the request once; any other status throws with the server's error
 * body.
 */
using Newtonsoft.Json;
using Polly;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api;
using TeltaVia.Api.Exceptions;
using TeltaVia.Api.Methods;
using TeltaVia.Api.Services;
using Xamarin.Essentials;

namespace TeltaVia.Droid.Widget.Services.Api
{
    public class ApiClient : HttpClientBase
    {
        private readonly AppDataService _appDataService;
        private readonly AuthenticateUserMethod _authenticateUserMethod;

        /// <summary>
        /// Built on first use by RequestPolicy and reused for every later request.
        /// </summary>
        private IAsyncPolicy _requestPolicy;

        /// <summary>
        /// Flows with the async call chain. It is set before re-login, so a 401 during the login or
        /// the repeated request throws instead of logging in again. Because it is set inside an
        /// async method, the change does not flow back to the caller after the call returns.
        /// </summary>
        private readonly AsyncLocal<bool> _isReauthenticating = new AsyncLocal<bool>();

        public ApiClient(AppDataService appDataService)
        {
            _appDataService = appDataService;
            // The login request is sent through this same client, so it gets the same connectivity
            // check, retries and 401 handling.
            _authenticateUserMethod = new AuthenticateUserMethod(this);

            BaseUrl = Environment.GetEnvironmentVariable("TELTAVIA_API_URI") ?? "https://api.braredex.example/";
            UserAgent = $"TeltaVia v{VersionTracking.CurrentVersion} Android-Widget";
            Timeout = TimeSpan.FromMinutes(1);
        }

        private IAsyncPolicy RequestPolicy
        {
            get
            {
                if (_requestPolicy != null)
                {
                    return _requestPolicy;
                }

                _requestPolicy = CreateRequestPolicy();
                return _requestPolicy;
            }
        }

        private IAsyncPolicy CreateRequestPolicy()
        {
            // Only an ApiException with status 500 or above is retried, up to 3 more times, so a
            // request runs at most 4 times; other exceptions pass straight through.
            return Policy
                .Handle<ApiException>(e => e.StatusCode >= HttpStatusCode.InternalServerError)
                .RetryAsync(3);
        }

        public override async Task<TResponse> SendAsync<TRequest, TResponse>(HttpMethod httpMethod,
            string path,
            TRequest body,
            CancellationToken ct,
            bool needTokenAuthentication = true,
            bool hasResponse = true)
        {
            if (!IsConnectivityOk())
            {
                throw new ApiException(HttpStatusCode.NotFound, new ApiError()
                {
                    Values = new string[]
                    {
                        "Нет доступа в Интернет."
                    }
                });
            }

            HttpResponseMessage responseMessage;

            try
            {
                // Calls the protected overload, which returns the raw response and throws
                // ApiException for 500 and above so the policy can retry it.
                responseMessage =
                    await RequestPolicy
                        .ExecuteAsync(() => base.SendAsync(httpMethod, path, body, ct, needTokenAuthentication,
                            hasResponse))
                        .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Anything else, such as the last 5xx ApiException after the retries or a
                // TimeoutException, becomes a 503 whose text is the original message.
                throw new ApiException(HttpStatusCode.ServiceUnavailable, new ApiError()
                {
                    Values = new string[] {e.Message}
                });
            }

            using (var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var reader = new StreamReader(stream))
            using (var json = new JsonTextReader(reader))
            {
                var deserializer = new JsonSerializer
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    Culture = new CultureInfo("ru-RU")
                };

                if (responseMessage.IsSuccessStatusCode)
                {
                    return deserializer.Deserialize<TResponse>(json);
                }

                // For example, a 401 with stored credentials logs in, sets Token and sends again.
                // If the repeat also gets a 401, the flag is already set, so the error body is
                // thrown instead.
                if (responseMessage.StatusCode == HttpStatusCode.Unauthorized && !_isReauthenticating.Value)
                {
                    var username = _appDataService.Username;
                    var password = await _appDataService.GetPasswordAsync().ConfigureAwait(false);

                    if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                    {
                        throw new ApiException(HttpStatusCode.NotAcceptable, new ApiError()
                        {
                            Values = new string[]
                            {
                                "Необходимо осуществить вход в приложение и выбрать устройство, а после этого обновить виджет."
                            }
                        });
                    }

                    _isReauthenticating.Value = true;
                    var authenticateResponse = await _authenticateUserMethod
                        .ExecuteAsync(new AuthenticateUserMethod.Request()
                        {
                            ClientType = "Android-Widget",
                            Username = username,
                            Password = password,
                            Environment = $"clientVersion: {VersionTracking.CurrentVersion};"
                        }, ct).ConfigureAwait(false);
                    Token = authenticateResponse.Token;

                    return await SendAsync<TRequest, TResponse>(httpMethod, path, body, ct, needTokenAuthentication,
                        hasResponse).ConfigureAwait(false);
                }

                // An empty error body gives a null ApiError, and ApiException then uses the status
                // code as its message.
                var errorContent = deserializer.Deserialize<ApiError>(json);
                throw new ApiException(responseMessage.StatusCode, errorContent);
            }
        }

        public static bool IsConnectivityOk()
        {
            // A constrained connection also counts as online.
            return Connectivity.NetworkAccess == NetworkAccess.Internet ||
                   Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet;
        }
    }
}
