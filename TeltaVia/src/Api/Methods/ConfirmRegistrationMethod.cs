/*
 * POSTs the phone number and SMS code to user/confirm with needTokenAuthentication: false. It
 * reads back a Response shaped like the sign-in one: a Token and the User.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.User;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Confirms the phone number with the code sent by SMS; signs the user in.
    /// </summary>
    public class ConfirmRegistrationMethod
    {
        private readonly IHttpClientBase _httpClient;

        public ConfirmRegistrationMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Post, "user/confirm", request, ct,
                needTokenAuthentication: false);
        }

        public class Request
        {
            public string PhoneNumber { get; set; }

            public string Code { get; set; }
        }

        /// <summary>
        /// Holds the same two fields as AuthenticateUserMethod.Response but is a separate type, so
        /// one cannot be passed where the other is expected.
        /// </summary>
        public class Response
        {
            public string Token { get; set; }

            public User User { get; set; }
        }
    }
}
