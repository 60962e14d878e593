/*
 * Stores push preferences with a PUT of "push-settings", the Request serialized as JSON with null
 * properties omitted; the call returns no data.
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
    /// Stores which push notifications the user gets for the device.
    /// </summary>
    public class PutPushSettingsMethod
    {
        private readonly IHttpClientBase _httpClient;

        public PutPushSettingsMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Put, "push-settings", request, ct,
                hasResponse: false);
        }

        public class Request
        {
            public string UserId { get; set; }

            public string DeviceId { get; set; }

            /// <summary>
            /// Null ids are dropped from the JSON body rather than sent as null, so leaving one
            /// unset and setting it to null look the same to the server.
            /// </summary>
            public string ObservableObjectId { get; set; }

            public string ObservableObjectGroupId { get; set; }

            /// <summary>
            /// Serialized as a JSON array of PushSettingsItem; a null list omits the pushSettings
            /// field entirely.
            /// </summary>
            public List<PushSettingsItem> PushSettings { get; set; }
        }
    }
}
