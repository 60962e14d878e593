/*
 * Sends a DELETE to objects with the object's Id and sets hasResponse false; the plain Task
 * returned reports only completion or failure.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Deletes an object with its devices.
    /// </summary>
    public class DeleteObjectMethod
    {
        private readonly IHttpClientBase _httpClient;

        public DeleteObjectMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Delete, "objects", request, ct,
                hasResponse: false);
        }

        /// <summary>
        /// Only the object's Id is sent; nothing here lists or removes its devices.
        /// </summary>
        public class Request
        {
            public string Id { get; set; }
        }
    }
}
