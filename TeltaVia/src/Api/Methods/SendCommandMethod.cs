/*
 * Sends a device command with a POST of "commands/send" and returns the CommandStatus deserialized
 * from the answer.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Sends a command to the device; CommandText carries "ccode=..." when the command needs it.
    /// </summary>
    public class SendCommandMethod
    {
        private readonly IHttpClientBase _httpClient;

        public SendCommandMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<CommandStatus> ExecuteAsync(Request request, CancellationToken ct)
        {
            // An empty success body yields a null CommandStatus, so callers cannot assume a
            // non-null result.
            return _httpClient.SendAsync<Request, CommandStatus>(HttpMethod.Post, "commands/send", request, ct);
        }

        public class Request
        {
            public string Id { get; set; }

            public string Provider { get; set; }

            public string DeviceId { get; set; }

            /// <summary>
            /// Passed through unchanged inside the JSON body, so any parameters a command needs
            /// have to be already written into this text.
            /// </summary>
            public string CommandText { get; set; }
        }
    }
}
