/*
 * Requests readings of one parameter with a GET of "stats/parameter" and returns them as a list of
 * StatsParameterItem.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.Stats;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Readings of one device parameter between From and To.
    /// </summary>
    public class GetStatsParameterMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetStatsParameterMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "stats/parameter", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            public string Type { get; set; }

            /// <summary>
            /// Sent as a query value formatted "yyyy-MM-ddTHH:mm:ss", with no offset and no
            /// fraction of a second, so From and To reach the server as written whatever their
            /// DateTimeKind.
            /// </summary>
            public DateTime From { get; set; }

            public DateTime To { get; set; }
        }

        public class Response : List<StatsParameterItem>
        {
        }
    }
}
