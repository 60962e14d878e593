/*
 * Registers a push token by POSTing the Request as a camelCase JSON body to "notifications/token";
 * nothing is read back.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Registers the push notification token of this app installation.
    /// </summary>
    public class PostNotificationTokenMethod
    {
        private readonly IHttpClientBase _httpClient;

        public PostNotificationTokenMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            // hasResponse false makes the transport return default without parsing the body, yet a
            // non-success status still throws ApiException, so the Task only signals completion.
            return _httpClient.SendAsync<Request, object>(HttpMethod.Post, "notifications/token", request, ct,
                hasResponse: false);
        }

        public class Request
        {
            public string Token { get; set; }

            public string AppId { get; set; }

            public string ClientType { get; set; }
        }
    }
}
