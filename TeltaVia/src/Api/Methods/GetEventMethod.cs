/*
 * Sends a GET to events/details with DeviceId, EventId and Timestamp and returns the single event
 * read as EventItem.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.Event;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// One event with its details, found by code and time.
    /// </summary>
    public class GetEventMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetEventMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<EventItem> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, EventItem>(HttpMethod.Get, "events/details", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            public string EventId { get; set; }

            /// <summary>
            /// If this is converted with ToUnixTimestamp, a Local value is moved to UTC first,
            /// while an Unspecified one is taken as UTC.
            /// </summary>
            public DateTime Timestamp { get; set; }
        }
    }
}
