/*
 * Sends a DELETE to geozones with the zone's Id and its ProviderAccountId, sets hasResponse false,
 * and returns a plain Task.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Deletes a geozone.
    /// </summary>
    public class DeleteGeozoneMethod
    {
        private readonly IHttpClientBase _httpClient;

        public DeleteGeozoneMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Delete, "geozones", request, ct,
                hasResponse: false);
        }

        /// <summary>
        /// ProviderAccountId can be taken from the Geozone being removed, which carries it.
        /// </summary>
        public class Request
        {
            public string Id { get; set; }

            public string ProviderAccountId { get; set; }
        }
    }
}
