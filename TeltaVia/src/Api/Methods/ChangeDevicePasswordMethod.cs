using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Changes the password of a provider account. IsLocal: only the password stored for
    /// the account changes (it was changed elsewhere), so OldPassword is not checked.
    /// </summary>
    public class ChangeDevicePasswordMethod
    {
        private readonly IHttpClientBase _httpClient;

        public ChangeDevicePasswordMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Post, "devices/password", request, ct,
                hasResponse: false);
        }

        public class Request
        {
            public string OldPassword { get; set; }

            public string Password { get; set; }

            public string ProviderAccountId { get; set; }

            public bool IsLocal { get; set; }

            public string CapchaCode { get; set; }

            public string CapchaId { get; set; }

            public string SmsCode { get; set; }
        }
    }
}
