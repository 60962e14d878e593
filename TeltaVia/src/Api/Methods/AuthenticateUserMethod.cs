/*
 * Sends Request as a POST to user/authenticate through IHttpClientBase and returns the body read
 * as Response. Unlike most calls here, it passes needTokenAuthentication: false.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.User;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Signs in with login and password; gives the session token and the user.
    /// </summary>
    public class AuthenticateUserMethod
    {
        private readonly IHttpClientBase _httpClient;

        public AuthenticateUserMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            // The task from SendAsync is returned as it is, so a fault or a cancellation reaches
            // the caller's await unchanged.
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Post, "user/authenticate", request, ct,
                needTokenAuthentication: false);
        }

        public class Request
        {
            public string Username { get; set; }

            public string Password { get; set; }

            public string ClientType { get; set; }

            public string Environment { get; set; }
        }

        public class Response
        {
            public string Token { get; set; }

            public User User { get; set; }
        }
    }
}
