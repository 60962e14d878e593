/*
 * Reads the start timers with a GET of "settings/timers"; both Request fields go in the query
 * string, and the JSON array answer becomes a Response.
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
    /// The device's start timers.
    /// </summary>
    public class GetSettingsTimerMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetSettingsTimerMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "settings/timers", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            public string Provider { get; set; }
        }

        /// <summary>
        /// A named list subclass, so the transport can deserialize a top-level JSON array straight
        /// into it; an empty body yields null, not an empty list.
        /// </summary>
        public class Response : List<SettingsTimer>
        {
        }
    }
}
