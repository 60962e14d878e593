// Stand-in for the telematics server: trips and geozones.
using System.Text.Json.Nodes;

namespace Server
{
    public static class GeoEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // GetTracksMethod: trips starting between from and to (Unix seconds, both included).
            app.On(state, "GET", "tracks", call =>
            {
                var from = call.Long("from");
                var to = call.Long("to");
                var tracks = TracksOf(state, (string)call.DeviceOfInput()["id"])
                    .Where(t => (long)t["startTimestamp"] >= from && (long)t["startTimestamp"] <= to)
                    .Select(t => t.DeepClone());
                return new JsonArray(tracks.ToArray());
            });

            // GetGeozonesMethod
            app.On(state, "GET", "geozones", call =>
            {
                var account = call.Str("providerAccountId");
                call.AccountDevices(account);
                return new JsonArray(GeozonesOf(state, account).Select(g => g.DeepClone()).ToArray());
            });

            // CreateGeozoneMethod
            app.On(state, "POST", "geozones", call =>
            {
                call.AccountDevices(call.Str("providerAccountId"));
                var geozone = new JsonObject { ["id"] = ServerState.NewId("g") };
                Fill(geozone, call);
                state.List("geozones").Add(geozone);
                return null;
            });

            // UpdateGeozoneMethod
            app.On(state, "PUT", "geozones", call =>
            {
                Fill(Find(state, call), call);
                return null;
            });

            // DeleteGeozoneMethod
            app.On(state, "DELETE", "geozones", call =>
            {
                state.List("geozones").Remove(Find(state, call));
                return null;
            });
        }

        public static IEnumerable<JsonObject> TracksOf(ServerState state, string deviceId)
        {
            return (state.Map("tracks")[deviceId] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();
        }

        private static IEnumerable<JsonObject> GeozonesOf(ServerState state, string account)
        {
            return state.List("geozones").OfType<JsonObject>().Where(g => (string)g["providerAccountId"] == account);
        }

        private static JsonObject Find(ServerState state, Call call)
        {
            var account = call.Str("providerAccountId");
            call.AccountDevices(account);
            var id = call.Str("id");
            return GeozonesOf(state, account).FirstOrDefault(g => (string)g["id"] == id)
                   ?? throw new ApiFault(404, "Геозона не найдена");
        }

        private static void Fill(JsonObject geozone, Call call)
        {
            geozone["name"] = call.Str("name");
            geozone["providerAccountId"] = call.Str("providerAccountId");
            geozone["points"] = call.Array("points").DeepClone();
            geozone["isActive"] = call.Bool("isActive");
            geozone["isSms"] = call.Bool("isSms");
        }
    }
}
