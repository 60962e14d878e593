/*
 * Lists orders with a GET of "simcard/orders"; UpdateSimCardOrderMethod sends a PUT to the same
 * path to place orders.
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
    /// The user's orders of one service type.
    /// </summary>
    public class GetSimCardOrderMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetSimCardOrderMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "simcard/orders", request, ct);
        }

        public class Request
        {
            public string UserId { get; set; }

            /// <summary>
            /// Null omits serviceType from the query string, leaving the server to decide which
            /// orders match.
            /// </summary>
            public string ServiceType { get; set; }
        }

        /// <summary>
        /// Wraps the order list in Data; an empty body yields a null Response, not one with an
        /// empty list.
        /// </summary>
        public class Response
        {
            public List<SimCardOrder> Data { get; set; }
        }
    }
}
