/*
 * Sends API requests through the injected Polly policy and turns each response into a typed result
 * or an exception, reading numbers with the two lenient JSON converters defined below. SendAsync
 * checks connectivity, runs the base-class send inside the policy, and deserializes a 2xx body
 * into TResponse. On 401 it logs in again silently from stored credentials, or routes to login,
 * and then resends. On 407 it shows a device credential screen and resends if that succeeds; on
 * 412 it opens a user-action page and throws; other failures become ApiException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using TeltaVia.Api;
using TeltaVia.Api.Exceptions;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.User;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Helpers;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.User;
using TeltaVia.ViewModels.State;

namespace TeltaVia.Services.ApiClient
{
    public class ApiClient : HttpClientBase
    {
        private readonly IAsyncPolicy _requestPolicy;
        private readonly ICurrentUser _currentUser;
        private readonly IRouter _router;
        private readonly IViewModelPresenter _viewModelPresenter;
        /// <summary>
        /// Stops the 401 handling from looping: it is set before the resend and flows into the
        /// nested SendAsync, which then skips re-login and throws ApiException. AsyncLocal changes
        /// made inside an async method do not flow back to its caller, so the next top-level
        /// request starts with the caller's value.
        /// </summary>
        private static readonly AsyncLocal<bool> _isUnauthorizedRetry = new AsyncLocal<bool>();

        public ApiClient(IAsyncPolicy requestPolicy,
            ICurrentUser currentUser,
            IRouter router,
            IViewModelPresenter viewModelPresenter)
        {
            _requestPolicy = requestPolicy;
            _currentUser = currentUser;
            _router = router;
            _viewModelPresenter = viewModelPresenter;
        }

        private IUserService _userService;

        /// <summary>
        /// Resolved from the container on first access and then cached; only the 401 re-login path
        /// uses it.
        /// </summary>
        private IUserService UserService
        {
            get
            {
                if (_userService != null)
                {
                    return _userService;
                }

                _userService = IoC.Container.Resolve<IUserService>();
                return _userService;
            }
        }

        public override async Task<TResponse> SendAsync<TRequest, TResponse>(
            HttpMethod httpMethod, string path, TRequest body,
            CancellationToken ct, bool needTokenAuthentication = true,
            bool hasResponse = true
        )
        {
            // Fails fast when offline, before the policy or any send runs.
            if (!ConnectivityHelper.HasInternetConnection())
            {
                throw new NoInternetConnectionException();
            }


            HttpResponseMessage httpResponseMessage;

            try
            {
                httpResponseMessage = await _requestPolicy.ExecuteAsync(()
                    => base.SendAsync(httpMethod, path, body, ct, needTokenAuthentication,
                        hasResponse)).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // Cancellation is rethrown above untouched; any other failure from the policy or
                // transport becomes a 503 ApiException with an empty ApiError.
                throw new ApiException(HttpStatusCode.ServiceUnavailable, new ApiError());
            }

            // The body is read once through this reader, so each path below deserializes from it a
            // single time.
            await using var stream = await httpResponseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using var reader = new StreamReader(stream);
            using var json = new JsonTextReader(reader);

            // Unknown properties are ignored, JSON nulls leave members unchanged, and the
            // invariant culture keeps number parsing independent of the device locale.
            var serializer = new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,                
                Culture = CultureInfo.InvariantCulture
            };
            serializer.Converters.Add(new DoubleConverter());
            serializer.Converters.Add(new DecimalConverter());

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                var response = serializer.Deserialize<TResponse>(json);

                return response;
            }

            switch (httpResponseMessage.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    // A second 401 in the same resend chain goes straight to the ApiError path
                    // below the switch.
                    if (_isUnauthorizedRetry.Value)
                    {
                        break;
                    }
                    _isUnauthorizedRetry.Value = true;
                    // Silent re-login needs PIN sign-in or a remembered password, plus a non-blank
                    // username and password; otherwise the user is routed to login further down.
                    if (_currentUser.IsAltAuthByPin || _currentUser.RememberPassword)
                    {
                        var username = _currentUser.Username;
                        var password = await _currentUser.GetPasswordAsync().ConfigureAwait(false);

                        if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
                        {
                            try
                            {
                                await UserService.LoginAsync(username, password, ct)
                                    .ConfigureAwait(false);
                            }
                            catch (Exception)
                            {
                                // A failed re-login routes to the login screen, and the request is
                                // still resent.
                                await _router.RouteToLoginAsync().ConfigureAwait(false);
                            }

                            // The request is sent again once. If the server answers 401 again, the
                            // ApiError handling below is used.
                            return await SendAsync<TRequest, TResponse>(httpMethod, path, body, ct,
                                needTokenAuthentication, hasResponse).ConfigureAwait(false);
                        }
                    }

                    // The request is resent once routing completes; because the flag is already
                    // set, another 401 ends in ApiException.
                    await _router.RouteToLoginAsync().ConfigureAwait(false);
                    return await SendAsync<TRequest, TResponse>(httpMethod, path, body, ct, needTokenAuthentication,
                        hasResponse).ConfigureAwait(false);
                case HttpStatusCode.ProxyAuthenticationRequired:
                    // A true result from the credential screen resends the request, and false
                    // falls through to the ApiError path. This branch does not use the 401 flag,
                    // so each repeated 407 shows the screen again.
                    var isSucceed = await _router.RouteAsync<bool>(Routes.ChangeDeviceLoginAndPass(true), ct);
                    if (isSucceed)
                    {
                        return await SendAsync<TRequest, TResponse>(httpMethod, path, body, ct,
                            needTokenAuthentication,
                            hasResponse).ConfigureAwait(false);
                    }

                    break;

                case HttpStatusCode.PreconditionFailed:
                    // A 412 body holds a UserRequiredAction rather than an ApiError; the page
                    // opens with its model before the exception is thrown, so the call still
                    // fails.
                    var userRequiredAction = serializer.Deserialize<UserRequiredAction>(json);
                    var userRequiredActionException = new UserRequiredActionException(userRequiredAction);

                    await _viewModelPresenter.OpenViewModelAsync(typeof(HandleUserActionPageViewModel), ct,
                        userRequiredActionException.UserActionModel);

                    throw userRequiredActionException;
            }

            // Reached by a repeated 401, a declined 407 and every status not handled above.
            var apiError = serializer.Deserialize<ApiError>(json);
            throw new ApiException(httpResponseMessage.StatusCode, apiError);
        }
    }

    /// <summary>
    /// Reads decimal and decimal? from JSON numbers or from strings that use a comma or a dot as
    /// the decimal separator; writing through it throws NotSupportedException.
    /// </summary>
    public class DecimalConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
{
            return (objectType == typeof(decimal) || objectType == typeof(decimal?));
        }
    
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
            {
                return token.ToObject<decimal>();
            }
        
            if (token.Type == JTokenType.String)
            {
                var stringValue = token.ToString();
                // The last comma or dot is taken as the decimal separator. The integer part keeps
                // only digits and minus signs, and the fraction is kept as is. For "1 234,56" the
                // separator is at index 5, "1 234" becomes "1234", and "1234.56" parses to
                // 1234.56.
                var lastseppos = stringValue.LastIndexOfAny(new char[] { ',', '.' });
                if (lastseppos > 0)
                {
                    var intpart = stringValue.Substring(0, lastseppos);
                    var fractpart = stringValue.Substring(lastseppos + 1);
                    stringValue = Regex.Replace(intpart, @"[^-0-9]*", "") + "." + fractpart;
                }
                else
                {
                    // When there is no separator after position 0, every non-digit, non-minus
                    // character is stripped, so "12 500" becomes 12500.
                    stringValue = Regex.Replace(stringValue, @"[^-0-9]*", "");
                }
                if (decimal.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d))
                {
                    return d;
                }
                throw new JsonSerializationException("Unexpected token type: " +
                        token.Type.ToString());                        
            }
            // JSON null is accepted only for decimal?. Null for plain decimal, unparseable text
            // and any other token type throw JsonSerializationException.
            if (token.Type == JTokenType.Null && objectType == typeof(decimal?))
            {
                return null;
            }
            
            throw new JsonSerializationException("Unexpected token type: " +
                                                 token.Type.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Applies the same rules as DecimalConverter to double and double?; for example, "3,5" parses
    /// to 3.5.
    /// </summary>
    public class DoubleConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
{
            return (objectType == typeof(double) || objectType == typeof(double?));
        }
    
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
            {
                return token.ToObject<double>();
            }
        
            if (token.Type == JTokenType.String)
            {
                var stringValue = token.ToString();
                var lastseppos = stringValue.LastIndexOfAny(new char[] { ',', '.' });
                if (lastseppos > 0)
                {
                    var intpart = stringValue.Substring(0, lastseppos);
                    var fractpart = stringValue.Substring(lastseppos + 1);
                    stringValue = Regex.Replace(intpart, @"[^-0-9]*", "") + "." + fractpart;
                }
                else
                {
                    stringValue = Regex.Replace(stringValue, @"[^-0-9]*", "");
                }
                if (double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double d))
                {
                    return d;
                }
                throw new JsonSerializationException("Unexpected token type: " +
                        token.Type.ToString());                        
            }
            if (token.Type == JTokenType.Null && objectType == typeof(double?))
            {
                return null;
            }
            
            throw new JsonSerializationException("Unexpected token type: " +
                                                 token.Type.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
