/*
 * Updates the profile with a PUT of "user", sending the Request as JSON and deserializing the
 * answer into User.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.User;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Changes the user's name, e-mail and time zone; gives the user as stored.
    /// </summary>
    public class PutUserMethod
    {
        private readonly IHttpClientBase _httpClient;

        public PutUserMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<User> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, User>(HttpMethod.Put, "user", request, ct);
        }

        public class Request
        {
            public string Id { get; set; }

            public string FullName { get; set; }

            public string Email { get; set; }

            /// <summary>
            /// A long, so it is always present in the JSON body, with 0 sent when unset;
            /// null-skipping applies only to reference and nullable values.
            /// </summary>
            public long DateTimeOffset { get; set; }
        }
    }
}
