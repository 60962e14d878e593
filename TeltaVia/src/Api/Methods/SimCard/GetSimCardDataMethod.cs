/*
 * Reads SIM card data with a GET of "simcard/data", sending UserId as a query parameter.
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
    /// The user's SIM cards.
    /// </summary>
    public class GetSimCardDataMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetSimCardDataMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "simcard/data", request, ct);
        }

        public class Request
        {
            public string UserId { get; set; }
        }

        /// <summary>
        /// Unlike the list-typed responses elsewhere, the answer is an object whose Data property
        /// holds the cards, so the array is read from a data member of the JSON.
        /// </summary>
        public class Response
        {
            public List<SimCardData> Data { get; set; }
        }
    }
}
