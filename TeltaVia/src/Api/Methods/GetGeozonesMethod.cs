/*
 * Sends a GET to geozones with a ProviderAccountId and returns the list read as Response, a List
 * of Geozone. The same path takes a POST in CreateGeozoneMethod and a DELETE in
 * DeleteGeozoneMethod.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Geozones of a provider account.
    /// </summary>
    public class GetGeozonesMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetGeozonesMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "geozones", request, ct);
        }

        public class Request
        {
            public string ProviderAccountId { get; set; }
        }

        public class Response : List<Geozone>
        {
        }
    }
}
