/*
 * POSTs Login and Code to user/password/confirm with needTokenAuthentication and hasResponse both
 * false. The method returns a plain Task, so callers learn only whether the call finished or
 * failed, and object is just the type argument SendAsync requires.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Confirms the password change with the code sent by SMS.
    /// </summary>
    public class ConfirmRestoreUserPasswordMethod
    {
        private readonly IHttpClientBase _httpClient;

        public ConfirmRestoreUserPasswordMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Post, "user/password/confirm", request, ct,
                needTokenAuthentication: false, hasResponse: false);
        }

        public class Request
        {
            public string Login { get; set; }

            public string Code { get; set; }
        }
    }
}
