using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Services;

namespace TeltaVia.Api.Methods
{
    /// <summary>
    /// Driving scores from From to To, one item per day or per month (Grouping "day" or "month");
    /// TimeStamp is the start of the day or month in Unix seconds.
    /// </summary>
    public class GetDrivingScoreHistoryMethod
    {
        private readonly IHttpClientBase _httpClient;

        public GetDrivingScoreHistoryMethod(IHttpClientBase httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Response> ExecuteAsync(Request request, CancellationToken ct)
        {
            return _httpClient.SendAsync<Request, Response>(HttpMethod.Get, "driving-score/history", request, ct);
        }

        public class Request
        {
            public string DeviceId { get; set; }

            public DateTime From { get; set; }

            public DateTime To { get; set; }

            public string Grouping { get; set; }
        }

        public class Response
        {
            public List<Item> Items { get; set; }
        }

        public class Item
        {
            public int Score { get; set; }

            public long TimeStamp { get; set; }
        }
    }
}
