/*
 * Asks for an SMS code with a POST of "user/confirmation-code"; the phone number goes as JSON and
 * no answer is parsed.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Sends a confirmation code by SMS to the phone number.
    /// </summary>
    public class SendConfirmationCodeMethod
    {
        private readonly IHttpClientBase _httpClient;

        public SendConfirmationCodeMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            // Unlike registration, this keeps the default token authentication, so the session
            // token is attached whenever one is set.
            return _httpClient.SendAsync<Request, object>(HttpMethod.Post, "user/confirmation-code", request, ct,
                hasResponse: false);
        }

        public class Request
        {
            public string PhoneNumber { get; set; }
        }
    }
}
