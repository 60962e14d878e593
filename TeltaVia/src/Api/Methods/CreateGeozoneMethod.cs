/*
 * POSTs a new geozone to geozones with hasResponse false and returns a plain Task, so the caller
 * receives no id or other data for the new zone.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Creates a geozone.
    /// </summary>
    public class CreateGeozoneMethod
    {
        private readonly IHttpClientBase _httpClient;

        public CreateGeozoneMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Post, "geozones", request, ct, hasResponse: false);
        }

        public class Request
        {
            public string Name { get; set; }

            public string ProviderAccountId { get; set; }

            public bool IsActive { get; set; }

            public bool IsSms { get; set; }

            /// <summary>
            /// Points are the zone's corners as CoordinatePoint, the same type that Geozone holds.
            /// </summary>
            public CoordinatePoint[] Points { get; set; }
        }
    }
}
