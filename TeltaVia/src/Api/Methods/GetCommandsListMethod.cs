/*
 * Sends a GET to commands with a DeviceId and returns the list read as Response.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Commands the device accepts.
    /// </summary>
    public class GetCommandsListMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetCommandsListMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "commands", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }
        }

        /// <summary>
        /// Response is itself a List of CommandItem with no wrapping object, so callers enumerate
        /// it directly; an empty list means no commands came back.
        /// </summary>
        public class Response : List<CommandItem>
        {
        }
    }
}
