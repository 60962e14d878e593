/*
 * Sends a GET to push-settings and returns the settings read as Response, a List of
 * PushSettingsItem.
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
    /// Which push notifications the user gets for the device.
    /// </summary>
    public class GetPushSettingsMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetPushSettingsMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "push-settings", request, ct);
        }

        /// <summary>
        /// Four ids can be set: the user, a device, an observable object and an observable object
        /// group. Nothing here requires any of them or checks that they agree.
        /// </summary>
        public class Request
        {
            public string UserId { get; set; }

            public string DeviceId { get; set; }

            public string ObservableObjectId { get; set; }

            public string ObservableObjectGroupId { get; set; }
        }

        public class Response : List<PushSettingsItem>
        {
        }
    }
}
