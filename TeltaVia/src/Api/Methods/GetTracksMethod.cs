/*
 * Lists trips with a GET of "tracks", the three Request values travelling as deviceId, from and to
 * query parameters.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Trips of the device that start between From and To (Unix seconds, inclusive).
    /// </summary>
    public class GetTracksMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetTracksMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "tracks", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            /// <summary>
            /// A plain long, written with the invariant culture, so no digit grouping or local
            /// separators enter the query; unlike a DateTime it is not reformatted.
            /// </summary>
            public long From { get; set; }

            public long To { get; set; }
        }

        public class Response : List<Track>
        {
        }
    }
}
