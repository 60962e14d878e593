/*
 * Sends a GET to commands/status with the command's Id and returns the body read as CommandStatus.
 * Each call is a single check, so a caller following a command has to call it again.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// State of a sent command.
    /// </summary>
    public class GetCommandStatusMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetCommandStatusMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<CommandStatus> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, CommandStatus>(HttpMethod.Get, "commands/status", request, ct);
        }

        public class Request
        {
            public string Id { get; set; }
        }
    }
}
