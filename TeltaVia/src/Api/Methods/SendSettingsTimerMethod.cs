/*
 * Writes the start timer list with a POST of "settings/timers", the same path
 * GetSettingsTimerMethod reads with a GET.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.Settings;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Replaces the device's start timers.
    /// </summary>
    public class SendSettingsTimerMethod
    {
        private readonly IHttpClientBase _httpClient;

        public SendSettingsTimerMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, object>(HttpMethod.Post, "settings/timers", request, ct,
                hasResponse: false);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            /// <summary>
            /// Sent as a JSON array: an empty list goes as [], while null drops the timers field
            /// from the body.
            /// </summary>
            public List<SettingsTimer> Timers { get; set; }
        }
    }
}
