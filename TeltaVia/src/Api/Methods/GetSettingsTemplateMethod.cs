/*
 * Fetches the settings template with a GET of "settings/template", sending DeviceId as the
 * deviceId query parameter through the injected transport and returning its deserialized body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.Settings;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// The settings template of the device.
    /// </summary>
    public class GetSettingsTemplateMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetSettingsTemplateMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<SettingsTemplate> ExecuteAsync(Request request, CancellationToken ct)
        {
            // Authenticated by default; a non-success status surfaces as ApiException from
            // HttpClientBase, while an empty success body yields null.
            return _httpClient.SendAsync<Request, SettingsTemplate>(HttpMethod.Get, "settings/template", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }
        }
    }
}
