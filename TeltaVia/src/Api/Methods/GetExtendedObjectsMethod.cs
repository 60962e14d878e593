/*
 * Sends a GET to objects, the same path CreateObjectMethod posts to, and returns the list read as
 * Response.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Models;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// The user's objects with their devices.
    /// </summary>
    public class GetExtendedObjectsMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetExtendedObjectsMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "objects", request, ct);
        }

        /// <summary>
        /// Request has no fields, yet an instance is still passed to SendAsync, whose signature
        /// takes one.
        /// </summary>
        public class Request
        {
        }

        public class Response : List<ObjectItem>
        {
        }
    }
}
