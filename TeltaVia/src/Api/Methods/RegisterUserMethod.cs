/*
 * Registers an account with an unauthenticated POST of "user/register" and returns the Token the
 * server issues.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Creates an account whose phone number is still to be confirmed.
    /// </summary>
    public class RegisterUserMethod
    {
        private readonly IHttpClientBase _httpClient;

        public RegisterUserMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            // needTokenAuthentication false keeps any stored session token out of the
            // Authorization header for this request.
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Post, "user/register", request, ct,
                needTokenAuthentication: false);
        }

        public class Request
        {
            public string FullName { get; set; }

            public string Email { get; set; }

            public string UserName { get; set; }

            public string PhoneNumber { get; set; }

            public string Password { get; set; }

            public long DateTimeOffset { get; set; }
        }

        public class Response
        {
            /// <summary>
            /// Returned as is; it is not copied into IHttpClientBase.Token here, and later
            /// authenticated calls send only what has been assigned there.
            /// </summary>
            public string Token { get; set; }
        }
    }
}
