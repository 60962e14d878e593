/*
 * Saves setting values with a PUT of "settings" whose JSON body carries the device id and the
 * changed items; success yields no result and failure throws from the transport.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.Settings;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Stores changed setting values of the device.
    /// </summary>
    public class PutSettingsMethod
    {
        private readonly IHttpClientBase _httpClient;

        public PutSettingsMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Put, "settings", request, ct, hasResponse: false);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            /// <summary>
            /// A null list leaves the settings field out of the body, since nulls are ignored when
            /// serializing.
            /// </summary>
            public List<SettingsItem> Settings { get; set; }
        }
    }
}
