/*
 * Starts a password reset with an unauthenticated POST of "user/password/restore" carrying Login
 * and NewPassword as JSON.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Starts a password change; the code to confirm it goes by SMS.
    /// </summary>
    public class RestoreUserPasswordMethod
    {
        private readonly IHttpClientBase _httpClient;

        public RestoreUserPasswordMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            // Skips both the Authorization header and response parsing; a non-success status still
            // throws ApiException, so completion means the server accepted the request.
            return _httpClient.SendAsync<Request, object>(HttpMethod.Post, "user/password/restore", request, ct,
                needTokenAuthentication: false, hasResponse: false);
        }

        public class Request
        {
            public string Login { get; set; }

            public string NewPassword { get; set; }
        }
    }
}
