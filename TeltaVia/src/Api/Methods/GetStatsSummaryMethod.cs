/*
 * Fetches mileage and speed statistics for one device over a time range. ExecuteAsync sends
 * Request as a GET to stats/summary through the injected client and reads the answer as a list of
 * StatsSummaryItem.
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
    /// Mileage and speeds between From and To: one item per day, or per trip within one day.
    /// </summary>
    public class GetStatsSummaryMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetStatsSummaryMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "stats/summary", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            public DateTime From { get; set; }

            public DateTime To { get; set; }
        }

        /// <summary>
        /// Derives from List so that a JSON array answer deserializes straight into it.
        /// </summary>
        public class Response : List<StatsSummaryItem>
        {
        }
    }
}
