/*
 * Renames an object with a PUT of "objects" and returns the ObjectItem deserialized from the
 * server's answer.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Models;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Renames an object.
    /// </summary>
    public class UpdateObjectMethod
    {
        private readonly IHttpClientBase _httpClient;

        public UpdateObjectMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<ObjectItem> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, ObjectItem>(HttpMethod.Put, "objects", request, ct);
        }

        public class Request
        {
            /// <summary>
            /// Both fields go in the JSON body; a null Name is dropped from it rather than sent as
            /// null.
            /// </summary>
            public string Id { get; set; }

            public string Name { get; set; }
        }
    }
}
