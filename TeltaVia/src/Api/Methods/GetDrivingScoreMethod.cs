/*
 * Sends a GET to driving-score with a DeviceId and returns the figures read as Response.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Today's driving score (0..100), the counts of speeding, hard accelerations, brakes and
    /// turns, and the driver's place among UserCount drivers.
    /// </summary>
    public class GetDrivingScoreMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetDrivingScoreMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "driving-score", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }
        }

        /// <summary>
        /// Position is a rank out of UserCount, so Position 3 with UserCount 40 reads as third of
        /// forty. Every field is an int, so Score has no fractional part.
        /// </summary>
        public class Response
        {
            public int Score { get; set; }

            public int Speed { get; set; }

            public int Accelerations { get; set; }

            public int Brakes { get; set; }

            public int Turns { get; set; }

            public int Position { get; set; }

            public int UserCount { get; set; }
        }
    }
}
