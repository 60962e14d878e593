/*
 * POSTs Request to devices, leaving the client's authentication options at their defaults, and
 * returns the created device read as DeviceItem.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Models;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Adds the device of the given provider account to an existing object.
    /// </summary>
    public class CreateDeviceMethod
    {
        private readonly IHttpClientBase _httpClient;

        public CreateDeviceMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<DeviceItem> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, DeviceItem>(HttpMethod.Post, "devices", request, ct);
        }

        /// <summary>
        /// Has the same fields as CreateObjectMethod.Request except ObjectId in place of Name: the
        /// account's Login and Password, a PhoneNumber, an ExternalDeviceId, the Provider, and
        /// fields for a captcha answer and an SMS code.
        /// </summary>
        public class Request
        {
            public string ObjectId { get; set; }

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
