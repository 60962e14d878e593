/*
 * Sends a GET to commands/groups with a DeviceId and returns the groups read as Response, a List
 * of CommandGroupItem.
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
    /// Groups of the device's commands.
    /// </summary>
    public class GetGroupsCommandListMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetGroupsCommandListMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "commands/groups", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }
        }

        /// <summary>
        /// Uses the same Request shape as GetCommandsListMethod, so one DeviceId serves both the
        /// flat list and the groups.
        /// </summary>
        public class Response : List<CommandGroupItem>
        {
        }
    }
}
