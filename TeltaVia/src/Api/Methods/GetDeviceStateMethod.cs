using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// The device's current state: main and alarm flags by key (null: unknown) and readings by key
    /// (for example "fuel", "voltage", "time" in Unix seconds).
    /// </summary>
    public class GetDeviceStateMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetDeviceStateMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "devices/state", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }
        }

        public class Response
        {
            public Dictionary<string, bool?> MainStates { get; set; } = new Dictionary<string, bool?>();

            public Dictionary<string, bool?> AlarmStates { get; set; } = new Dictionary<string, bool?>();

            public Dictionary<string, Parameter> AdditionalStates { get; set; } = new Dictionary<string, Parameter>();
        }

        public class Parameter
        {
            public string Value { get; set; }

            public string Unit { get; set; }
        }
    }
}
