/*
 * POSTs Request to objects and returns the created object read as ObjectItem. It shares the
 * account, phone, external id, provider, captcha and SMS fields with CreateDeviceMethod.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Models;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Creates an object with the device of the given provider account.
    /// </summary>
    public class CreateObjectMethod
    {
        private readonly IHttpClientBase _httpClient;

        public CreateObjectMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<ObjectItem> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, ObjectItem>(HttpMethod.Post, "objects", request, ct);
        }

        /// <summary>
        /// Name titles the new object; where CreateDeviceMethod needs an existing ObjectId, this
        /// request needs none because the object is made here.
        /// </summary>
        public class Request
        {
            public string Name { get; set; }

            public string Login { get; set; }

            public string Password { get; set; }

            public string PhoneNumber { get; set; }

            public string ExternalDeviceId { get; set; }

            public string CapchaCode { get; set; }

            public string CapchaId { get; set; }

            public string SmsCode { get; set; }

            public string Provider { get; set; }
        }
    }
}
