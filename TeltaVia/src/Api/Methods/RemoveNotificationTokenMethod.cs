/*
 * Unregisters a push token with a DELETE of "notifications/token"; AppId goes in the query string
 * rather than a body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Unregisters the push notification token of this app installation.
    /// </summary>
    public class RemoveNotificationTokenMethod
    {
        private readonly IHttpClientBase _httpClient;

        public RemoveNotificationTokenMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            // DELETE is one of the two verbs the transport sends as query parameters, so no JSON
            // body is attached to this request.
            return _httpClient.SendAsync<Request, object>(HttpMethod.Delete, "notifications/token", request, ct,
                hasResponse: false);
        }

        public class Request
        {
            public string AppId { get; set; }
        }
    }
}
