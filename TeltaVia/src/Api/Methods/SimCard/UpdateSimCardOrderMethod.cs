using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;
using TeltaVia.Api.Shared.SimCard;

namespace TeltaVia.Api.Methods.SimCard
{
    /// <summary>
    /// Places orders (an order without Id is new); PaymentUri is the page to pay them, if
    /// they need paying.
    /// </summary>
    public class UpdateSimCardOrderMethod
    {
        private readonly IHttpClientBase _httpClient;

        public UpdateSimCardOrderMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Put, "simcard/orders", request, ct);
        }

        public class Request
        {
            public List<SimCardOrder> Orders { get; set; }
        }

        public class Response
        {
            public string PaymentUri { get; set; }
        }
    }
}
