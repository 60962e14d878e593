// Stand-in for the telematics server: device events. The list gives each event's code, time,
// group, text and place; the single event adds the provider and the sensor data.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Server
{
    public static class EventEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // GetEventsMethod: from (inclusive) to (exclusive), newest first.
            app.On(state, "GET", "events", call =>
            {
                var deviceId = (string)call.DeviceOfInput()["id"];
                var from = call.Date("from");
                var to = call.Date("to");
                var events = EventsOf(state, deviceId)
                    .Where(e => TimeOf(e) >= from && TimeOf(e) < to)
                    .OrderByDescending(TimeOf)
                    .Select(e =>
                    {
                        var item = e.DeepClone().AsObject();
                        item.Remove("sensorsData");
                        (item["provider"] as JsonObject)?.Remove("providerName");
                        return (JsonNode)item;
                    });
                return new JsonArray(events.ToArray());
            });

            // GetEventMethod: found by its code and time.
            app.On(state, "GET", "events/details", call =>
            {
                var deviceId = (string)call.DeviceOfInput()["id"];
                var id = call.Str("eventId");
                var time = call.Date("timestamp");
                return EventsOf(state, deviceId).FirstOrDefault(e => (string)e["id"] == id && TimeOf(e) == time)
                       ?? throw new ApiFault(404, "Событие не найдено");
            });
        }

        private static IEnumerable<JsonObject> EventsOf(ServerState state, string deviceId)
        {
            return state.List("events").OfType<JsonObject>().Where(e => (string)e["deviceId"] == deviceId);
        }

        private static DateTime TimeOf(JsonObject e)
        {
            return DateTime.Parse((string)e["deviceTime"], CultureInfo.InvariantCulture);
        }
    }
}
