/*
 * POSTs a DeviceId and a Number to devices/phones and returns the body read as PhoneItem.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Models;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Gives the device a phone number.
    /// </summary>
    public class CreateDevicePhoneNumberMethod
    {
        private readonly IHttpClientBase _httpClient;

        public CreateDevicePhoneNumberMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<PhoneItem> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, PhoneItem>(HttpMethod.Post, "devices/phones", request, ct);
        }

        /// <summary>
        /// Number is sent exactly as set here; nothing in this class converts it to the API phone
        /// format.
        /// </summary>
        public class Request
        {
            public string DeviceId { get; set; }

            public string Number { get; set; }
        }
    }
}
