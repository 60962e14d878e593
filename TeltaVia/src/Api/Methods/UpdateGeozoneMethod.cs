/*
 * Saves a geozone with a PUT of "geozones", sending the Request as JSON; no answer body is read.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Changes a geozone.
    /// </summary>
    public class UpdateGeozoneMethod
    {
        private readonly IHttpClientBase _httpClient;

        public UpdateGeozoneMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Put, "geozones", request, ct, hasResponse: false);
        }

        public class Request
        {
            public string Id { get; set; }

            public string Name { get; set; }

            public string ProviderAccountId { get; set; }

            /// <summary>
            /// Bools are value types, so isActive and isSms are always sent, false when unset,
            /// unlike the string fields, which drop out when null.
            /// </summary>
            public bool IsActive { get; set; }

            public bool IsSms { get; set; }

            /// <summary>
            /// Serialized as a JSON array of points; null omits the field.
            /// </summary>
            public CoordinatePoint[] Points { get; set; }
        }
    }
}
