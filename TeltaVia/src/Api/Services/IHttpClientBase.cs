using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace TeltaVia.Api.Services
{
    /// <summary>
    /// The HTTP transport every API method sends through.
    /// </summary>
    public interface IHttpClientBase
    {
        /// <summary>
        /// Session token sent with authenticated requests; null sends none.
        /// </summary>
        string Token { get; set; }

        Task<TResponse> SendAsync<TRequest, TResponse>(HttpMethod httpMethod, string path, TRequest body,
            CancellationToken ct, bool needTokenAuthentication = true, bool hasResponse = true);
    }
}
