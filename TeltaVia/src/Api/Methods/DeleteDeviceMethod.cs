/*
 * Passes the Request with a DELETE to devices and sets hasResponse false; the returned Task only
 * says whether the call finished or failed.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Deletes a device.
    /// </summary>
    public class DeleteDeviceMethod
    {
        private readonly IHttpClientBase _httpClient;

        public DeleteDeviceMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Delete, "devices", request, ct,
                hasResponse: false);
        }

        /// <summary>
        /// Only Id is sent, with no ProviderAccountId as DeleteGeozoneMethod needs.
        /// </summary>
        public class Request
        {
            public string Id { get; set; }
        }
    }
}
