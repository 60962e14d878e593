/*
 * Changes a device phone number with a PUT of "devices/phones" and returns the PhoneItem the
 * server sends back.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Models;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Changes a phone number of the device.
    /// </summary>
    public class UpdateDevicePhoneNumberMethod
    {
        private readonly IHttpClientBase _httpClient;

        public UpdateDevicePhoneNumberMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<PhoneItem> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, PhoneItem>(HttpMethod.Put, "devices/phones", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            /// <summary>
            /// All three values travel in the JSON body; a null one is left out rather than sent as
            /// null.
            /// </summary>
            public string Id { get; set; }

            public string Number { get; set; }
        }
    }
}
