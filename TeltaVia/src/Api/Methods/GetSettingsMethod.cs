/*
 * Wraps one GET of "settings": ExecuteAsync hands the Request to the injected transport, which (in
 * HttpClientBase) turns its non-null properties into camelCase query parameters and deserializes
 * the answer into DeviceSettings.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.Setting;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// The device's setting values, with the template unless it is not newer than
    /// TemplateLastUpdated.
    /// </summary>
    public class GetSettingsMethod
    {
        /// <summary>
        /// The transport is kept for the instance's lifetime, so each call uses whatever Token it
        /// holds at that moment.
        /// </summary>
        private readonly IHttpClientBase _httpClient;

        public GetSettingsMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<DeviceSettings> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, DeviceSettings>(HttpMethod.Get, "settings", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            /// <summary>
            /// Null leaves templateLastUpdated out of the query string, because null values are
            /// dropped before the query is built.
            /// </summary>
            public long? TemplateLastUpdated { get; set; }
        }
    }
}
