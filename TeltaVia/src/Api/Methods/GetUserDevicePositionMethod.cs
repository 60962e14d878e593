/*
 * Asks "devices/position" with a GET for a device's last position and returns the answer as a list
 * of DevicePosition.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// The last known position of the device (a list of one).
    /// </summary>
    public class GetUserDevicePositionMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetUserDevicePositionMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "devices/position", request, ct);
        }

        public class Request
        {
            /// <summary>
            /// Neither id is checked here: a null one is simply left out of the query string.
            /// </summary>
            public string DeviceId { get; set; }

            public string UserId { get; set; }
        }

        public class Response : List<DevicePosition>
        {
        }
    }
}
