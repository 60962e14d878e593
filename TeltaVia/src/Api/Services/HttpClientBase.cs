using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using TeltaVia.Api.Exceptions;

namespace TeltaVia.Api.Services
{
    /// <summary>
    /// Sends API requests over HTTP. A path is relative to BaseUrl; GET and DELETE carry the
    /// request's properties in the query string, other verbs as a JSON body. The session token goes
    /// in the Authorization header as "Bearer {Token}".
    /// </summary>
    public class HttpClientBase : IHttpClientBase
    {
        // One client for all instances; the timeout is applied per request, since BaseUrl and
        // Timeout are set after construction.
        private static readonly HttpClient HttpClient = new HttpClient
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private static readonly JsonSerializerSettings RequestSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        private static readonly JsonSerializerSettings ResponseSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Culture = CultureInfo.InvariantCulture
        };

        public string BaseUrl { get; set; }

        public string UserAgent { get; set; }

        public TimeSpan? Timeout { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// Sends the request and reads the answer: a success status gives the deserialized body
        /// (default when hasResponse is false), any other status throws ApiException with the
        /// ApiError the body holds.
        /// </summary>
        public virtual async Task<TResponse> SendAsync<TRequest, TResponse>(HttpMethod httpMethod, string path,
            TRequest body, CancellationToken ct, bool needTokenAuthentication = true, bool hasResponse = true)
        {
            using (var response = await SendAsync(httpMethod, path, body, ct, needTokenAuthentication, hasResponse)
                       .ConfigureAwait(false))
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException(response.StatusCode, TryDeserialize<ApiError>(content));
                }

                return hasResponse ? Deserialize<TResponse>(content) : default;
            }
        }

        /// <summary>
        /// Sends the request and returns the response, with its content undisposed, for any status
        /// below 500; a server error (500 and above) throws ApiException, so a retry policy can
        /// repeat the request. A timeout throws TimeoutException; cancelling ct throws
        /// OperationCanceledException.
        /// </summary>
        protected async Task<HttpResponseMessage> SendAsync<TRequest>(HttpMethod httpMethod, string path,
            TRequest body, CancellationToken ct, bool needTokenAuthentication = true, bool hasResponse = true)
        {
            var sendsQuery = httpMethod == HttpMethod.Get || httpMethod == HttpMethod.Delete;
            var uri = (BaseUrl ?? string.Empty).TrimEnd('/') + "/" + path.TrimStart('/');
            if (sendsQuery)
            {
                uri += ToQueryString(body);
            }

            var request = new HttpRequestMessage(httpMethod, uri);

            if (!string.IsNullOrEmpty(UserAgent))
            {
                request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
            }

            if (needTokenAuthentication && !string.IsNullOrEmpty(Token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            }

            if (!sendsQuery && body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body, RequestSettings), Encoding.UTF8,
                    "application/json");
            }

            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                if (Timeout.HasValue)
                {
                    timeout.CancelAfter(Timeout.Value);
                }

                HttpResponseMessage response;
                try
                {
                    response = await HttpClient.SendAsync(request, timeout.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    throw new TimeoutException($"No answer to {httpMethod} {path} within {Timeout}.");
                }

                if ((int)response.StatusCode >= 500)
                {
                    using (response)
                    {
                        var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new ApiException(response.StatusCode, TryDeserialize<ApiError>(content));
                    }
                }

                return response;
            }
        }

        private static string ToQueryString(object body)
        {
            if (body == null)
            {
                return string.Empty;
            }

            var pairs = JObject.FromObject(body, JsonSerializer.Create(RequestSettings)).Properties()
                .Where(p => p.Value is JValue value && value.Type != JTokenType.Null)
                .Select(p => p.Name + "=" + Uri.EscapeDataString(ToQueryValue(((JValue)p.Value).Value)))
                .ToArray();

            return pairs.Length == 0 ? string.Empty : "?" + string.Join("&", pairs);
        }

        private static string ToQueryValue(object value)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "true" : "false";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static T Deserialize<T>(string content)
        {
            return string.IsNullOrWhiteSpace(content)
                ? default
                : JsonConvert.DeserializeObject<T>(content, ResponseSettings);
        }

        /// <summary>
        /// A proxy or a crashed server may answer an error with a body that is not JSON.
        /// </summary>
        private static T TryDeserialize<T>(string content)
        {
            try
            {
                return Deserialize<T>(content);
            }
            catch (JsonException)
            {
                return default;
            }
        }
    }
}
