/*
 * Sends a GET to events with DeviceId, From and To and returns the list read as Response, which is
 * itself a List of EventItem.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.Event;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Events of a device from From (inclusive) to To (exclusive).
    /// </summary>
    public class GetEventsMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetEventsMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "events", request, ct);
        }

        /// <summary>
        /// With From at one midnight and To at the next, the range covers exactly one whole day, as
        /// To is exclusive.
        /// </summary>
        public class Request
        {
            public string DeviceId { get; set; }

            public DateTime From { get; set; }

            public DateTime To { get; set; }
        }

        public class Response : List<EventItem>
        {
        }
    }
}
