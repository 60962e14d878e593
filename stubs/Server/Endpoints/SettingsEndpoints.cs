// Stand-in for the telematics server: device settings (a template per provider, the values per
// device), start timers and push notification settings.
using System.Text.Json.Nodes;

namespace Server
{
    public static class SettingsEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // GetSettingsTemplateMethod
            app.On(state, "GET", "settings/template", call =>
                TemplateOf(state, (string)call.DeviceOfInput()["provider"]) ?? throw new ApiFault(404, "Шаблон настроек не найден"));

            // GetSettingsMethod: the template is left out when it is not newer than templateLastUpdated.
            app.On(state, "GET", "settings", call =>
            {
                var device = call.DeviceOfInput();
                var template = TemplateOf(state, (string)device["provider"]);
                var known = call.Str("templateLastUpdated");
                var answer = new JsonObject { ["settings"] = ValuesOf(state, (string)device["id"]).DeepClone() };
                if (template != null && (known == null || long.Parse(known) < ((long?)template["updated"] ?? 0)))
                {
                    answer["settingsTemplate"] = template.DeepClone();
                }

                return answer;
            });

            // PutSettingsMethod: the sent values replace those with the same code.
            app.On(state, "PUT", "settings", call =>
            {
                var values = ValuesOf(state, (string)call.DeviceOfInput()["id"]);
                foreach (var item in call.Array("settings").OfType<JsonObject>())
                {
                    var kept = values.OfType<JsonObject>().FirstOrDefault(v => (string)v["code"] == (string)item["code"]);
                    if (kept == null)
                    {
                        values.Add(item.DeepClone());
                    }
                    else
                    {
                        kept["value"] = item["value"]?.DeepClone();
                    }
                }

                return null;
            });

            // GetSettingsTimerMethod
            app.On(state, "GET", "settings/timers", call =>
                state.Map("timers")[(string)call.DeviceOfInput()["id"]] ?? new JsonArray());

            // SendSettingsTimerMethod: the sent list replaces the device's timers.
            app.On(state, "POST", "settings/timers", call =>
            {
                state.Map("timers")[(string)call.DeviceOfInput()["id"]] = call.Array("timers").DeepClone();
                return null;
            });

            // GetPushSettingsMethod: a device without push settings yet gets them from the templates.
            app.On(state, "GET", "push-settings", call => new JsonArray(PushSettingsOf(state, call).Select(p => p.DeepClone()).ToArray()));

            // PutPushSettingsMethod
            app.On(state, "PUT", "push-settings", call =>
            {
                var kept = PushSettingsOf(state, call);
                foreach (var item in call.Array("pushSettings").OfType<JsonObject>())
                {
                    var setting = kept.FirstOrDefault(p => (string)p["id"] == (string)item["id"]);
                    if (setting != null)
                    {
                        setting["value"] = item["value"]?.DeepClone();
                    }
                }

                return null;
            });
        }

        public static JsonObject TemplateOf(ServerState state, string provider)
        {
            return state.List("settingsTemplates").OfType<JsonObject>().FirstOrDefault(t => (string)t["provider"] == provider);
        }

        private static JsonArray ValuesOf(ServerState state, string deviceId)
        {
            return (JsonArray)(state.Map("settings")[deviceId] ??= new JsonArray());
        }

        private static List<JsonObject> PushSettingsOf(ServerState state, Call call)
        {
            var deviceId = (string)call.DeviceOfInput()["id"];
            var settings = state.List("pushSettings");
            var mine = settings.OfType<JsonObject>()
                .Where(p => (string)p["userId"] == call.UserId && (string)p["deviceId"] == deviceId).ToList();
            if (mine.Count > 0)
            {
                return mine;
            }

            foreach (var template in state.List("pushTemplates").OfType<JsonObject>())
            {
                var setting = template.DeepClone().AsObject();
                setting["id"] = ServerState.NewId("ps");
                setting["userId"] = call.UserId;
                setting["deviceId"] = deviceId;
                settings.Add(setting);
                mine.Add(setting);
            }

            return mine;
        }
    }
}
