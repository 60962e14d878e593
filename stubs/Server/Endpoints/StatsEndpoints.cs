// Stand-in for the telematics server: mileage statistics worked out from the device's trips,
// parameter readings over time and the driving score.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Server
{
    public static class StatsEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // GetStatsSummaryMethod: over more than one calendar month, one item per month with trips (the part of
            // the month in the period); else one per day with trips, From and To both the day (no finer period).
            app.On(state, "GET", "stats/summary", call =>
            {
                var from = call.Date("from").Date;
                var to = call.Date("to").Date;
                var byMonth = from.Year != to.Year || from.Month != to.Month;
                var trips = GeoEndpoints.TracksOf(state, (string)call.DeviceOfInput()["id"])
                    .Select(t => (Day: FromUnix((long)t["startTimestamp"]).Date, Track: t))
                    .Where(t => t.Day >= from && t.Day <= to)
                    .ToList();

                var items = trips.GroupBy(t => byMonth ? new DateTime(t.Day.Year, t.Day.Month, 1) : t.Day)
                    .Select(period =>
                    {
                        var last = byMonth ? period.Key.AddMonths(1).AddDays(-1) : period.Key;
                        return Summary(period.Key < from ? from : period.Key, last > to ? to : last, period.Select(t => t.Track));
                    });
                return new JsonArray(items.ToArray());
            });

            // GetStatsParameterMethod
            app.On(state, "GET", "stats/parameter", call =>
            {
                var from = call.Date("from");
                var to = call.Date("to");
                var readings = (state.Map("statsParameters")[(string)call.DeviceOfInput()["id"]]?[call.Str("type")] as JsonArray)
                    ?.OfType<JsonObject>()
                    .Where(r => DateTime.Parse((string)r["time"], CultureInfo.InvariantCulture) is var time && time >= from && time <= to)
                    .Select(r => r.DeepClone());
                return new JsonArray(readings?.ToArray() ?? Array.Empty<JsonNode>());
            });

            // GetDrivingScoreMethod
            app.On(state, "GET", "driving-score", call =>
                ScoreOf(state, call)?["day"] ?? throw new ApiFault(404, "Нет данных об оценке вождения"));

            // GetDrivingScoreHistoryMethod: per day, or the average of each month.
            app.On(state, "GET", "driving-score/history", call =>
            {
                var from = call.Date("from").Date;
                var to = call.Date("to").Date;
                var days = (ScoreOf(state, call)?["history"] as JsonArray)?.OfType<JsonObject>()
                    .Select(d => (Date: DateTime.Parse((string)d["date"], CultureInfo.InvariantCulture).Date, Score: (int)d["score"]))
                    .Where(d => d.Date >= from && d.Date <= to)
                    .OrderBy(d => d.Date)
                    .ToList() ?? new List<(DateTime Date, int Score)>();
                var items = call.Str("grouping") == "month"
                    ? days.GroupBy(d => new DateTime(d.Date.Year, d.Date.Month, 1))
                        .Select(m => (Date: m.Key, Score: (int)Math.Round(m.Average(d => d.Score))))
                    : days;
                return new JsonObject
                {
                    ["items"] = new JsonArray(items.Select(i => (JsonNode)new JsonObject
                    {
                        ["score"] = i.Score,
                        ["timeStamp"] = new DateTimeOffset(i.Date, TimeSpan.Zero).ToUnixTimeSeconds()
                    }).ToArray())
                };
            });
        }

        private static JsonNode ScoreOf(ServerState state, Call call)
        {
            return state.Map("drivingScore")[(string)call.DeviceOfInput()["id"]];
        }

        private static DateTime FromUnix(long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }

        private static JsonNode Summary(DateTime from, DateTime to, IEnumerable<JsonObject> tracks)
        {
            var list = tracks.ToList();
            var distance = list.Sum(t => (double)t["distance"]);
            var seconds = list.Sum(t => (long)t["finishTimestamp"] - (long)t["startTimestamp"]);
            var maxSpeed = list.SelectMany(t => t["items"]?.AsArray().Select(i => (double)i["speed"]) ?? Enumerable.Empty<double>())
                .DefaultIfEmpty(0).Max();
            var average = seconds > 0 ? Math.Round(distance / (seconds / 3600.0), 1) : 0;
            return new JsonObject
            {
                ["from"] = from.ToString("yyyy-MM-ddTHH:mm:ss"),
                ["to"] = to.ToString("yyyy-MM-ddTHH:mm:ss"),
                ["distance"] = Math.Round(distance, 1),
                ["speed"] = average,
                ["averageSpeed"] = average,
                ["maxSpeed"] = maxSpeed,
                ["travelTime"] = seconds,
                ["engineTime"] = seconds
            };
        }
    }
}
