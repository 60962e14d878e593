/*
 * Lists offered services with a GET of "simcard/services" for the DeviceId query parameter.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.SimCard;

namespace TeltaVia.Api.Methods.SimCard
{
    /// <summary>
    /// SIM card services offered for the device.
    /// </summary>
    public class GetSimCardServiceMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetSimCardServiceMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "simcard/services", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }
        }

        /// <summary>
        /// Derives from List so the top-level JSON array maps onto it directly, unlike the
        /// Data-wrapped SIM card responses.
        /// </summary>
        public class Response : List<SimCardService>
        {
        }
    }
}
