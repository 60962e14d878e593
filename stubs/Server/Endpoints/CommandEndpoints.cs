// Stand-in for the telematics server: the commands of each provider and what sending one does to
// the device (the state keys its seed entry maps it to, an event, a status).
using System.Globalization;
using System.Text.Json.Nodes;

namespace Server
{
    public static class CommandEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // GetCommandsListMethod
            app.On(state, "GET", "commands", call => CommandsOf(state, call.DeviceOfInput()));

            // GetGroupsCommandListMethod
            app.On(state, "GET", "commands/groups", call =>
                state.Map("commandGroups")[(string)call.DeviceOfInput()["provider"]] ?? new JsonArray());

            // SendCommandMethod: a command with a Format needs "ccode=<the device's C-code>".
            app.On(state, "POST", "commands/send", call =>
            {
                var device = call.DeviceOfInput();
                var deviceId = (string)device["id"];
                var id = call.Str("id");
                var command = CommandsOf(state, device).OfType<JsonObject>().FirstOrDefault(c => (string)c["id"] == id)
                              ?? throw new ApiFault(404, "Команда не найдена");

                if (!string.IsNullOrEmpty((string)command["format"]) && device["_ccode"] != null
                    && call.Str("commandText") != "ccode=" + (string)device["_ccode"])
                {
                    throw new ApiFault(400, "Неверный C-код");
                }

                var deviceState = (JsonObject)(state.Map("states")[deviceId] ??= new JsonObject());
                var mainStates = (JsonObject)(deviceState["mainStates"] ??= new JsonObject());
                foreach (var (key, value) in (command["_mainStates"] as JsonObject ?? new JsonObject()))
                {
                    mainStates[key] = value.DeepClone();
                }

                var additional = (JsonObject)(deviceState["additionalStates"] ??= new JsonObject());
                additional["time"] = new JsonObject
                {
                    ["value"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)
                };

                if (command["_event"] is JsonObject template)
                {
                    var position = state.Map("positions")[deviceId];
                    state.List("events").Add(new JsonObject
                    {
                        ["deviceId"] = deviceId,
                        ["id"] = template["id"].DeepClone(),
                        ["deviceTime"] = ObjectEndpoints.Now(),
                        ["group"] = "Command",
                        ["provider"] = new JsonObject
                        {
                            ["message"] = template["message"].DeepClone(),
                            ["providerName"] = device["provider"].DeepClone()
                        },
                        ["coordinate"] = position == null
                            ? null
                            : new JsonObject
                            {
                                ["latitude"] = position["latitude"].DeepClone(),
                                ["longitude"] = position["longitude"].DeepClone()
                            },
                        ["sensorsData"] = new JsonArray()
                    });
                }

                var status = new JsonObject
                {
                    ["id"] = ServerState.NewId("s"),
                    ["status"] = "Completed",
                    ["_commandId"] = id,
                    ["_deviceId"] = deviceId
                };
                state.List("commandStatuses").Add(status);
                return status;
            });

            // GetCommandStatusMethod
            app.On(state, "GET", "commands/status", call =>
            {
                var id = call.Str("id");
                var status = state.List("commandStatuses").OfType<JsonObject>().FirstOrDefault(s => (string)s["id"] == id)
                             ?? throw new ApiFault(404, "Команда не найдена");
                call.Device((string)status["_deviceId"]);
                return status;
            });
        }

        private static JsonArray CommandsOf(ServerState state, JsonObject device)
        {
            return state.Map("commands")[(string)device["provider"]] as JsonArray ?? new JsonArray();
        }
    }
}
