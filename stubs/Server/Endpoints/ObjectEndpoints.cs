// Stand-in for the telematics server: the user's objects and devices, adding a device from the
// provider catalog (with the captcha, SMS code and choices its provider asks for), device
// passwords and phones, device state and position.
using System.Text.Json.Nodes;

namespace Server
{
    public static class ObjectEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // GetExtendedObjectsMethod
            app.On(state, "GET", "objects", call => new JsonArray(call.Objects().Select(o => o.DeepClone()).ToArray()));

            // CreateObjectMethod: a new object holding the new device; a name sent must not be blank.
            app.On(state, "POST", "objects", call =>
            {
                if (call.Str("name") is string name && string.IsNullOrWhiteSpace(name))
                {
                    throw new ApiFault(400, "Название объекта не может быть пустым");
                }

                var device = NewDevice(call);
                var obj = new JsonObject
                {
                    ["id"] = ServerState.NewId("o"),
                    ["name"] = call.Str("name") ?? (string)device["name"],
                    ["created"] = Now(),
                    ["devices"] = new JsonArray(device),
                    ["_userId"] = call.UserId
                };
                state.List("objects").Add(obj);
                return obj;
            });

            // UpdateObjectMethod
            app.On(state, "PUT", "objects", call =>
            {
                var obj = call.Object(call.Str("id"));
                obj["name"] = call.Str("name");
                return obj;
            });

            // DeleteObjectMethod
            app.On(state, "DELETE", "objects", call =>
            {
                state.List("objects").Remove(call.Object(call.Str("id")));
                return null;
            });

            // CreateDeviceMethod: the new device joins an existing object.
            app.On(state, "POST", "devices", call =>
            {
                var obj = call.Object(call.Str("objectId"));
                var device = NewDevice(call);
                obj["devices"].AsArray().Add(device);
                return device;
            });

            // DeleteDeviceMethod
            app.On(state, "DELETE", "devices", call =>
            {
                var id = call.Str("id");
                var device = call.Devices().FirstOrDefault(d => (string)d["id"] == id)
                             ?? throw new ApiFault(404, "Устройство не найдено");
                device.Parent.AsArray().Remove(device);
                return null;
            });

            // ChangeDevicePasswordMethod: completes a pending action of the account (the texted code
            // or the captcha); otherwise a non-local change needs the old password.
            app.On(state, "POST", "devices/password", call =>
            {
                var account = call.Str("providerAccountId");
                var devices = call.AccountDevices(account);
                var action = devices.Select(d => d["_userAction"]).FirstOrDefault(a => a != null);
                if (action != null)
                {
                    var done = (string)action["type"] == "EnterSms"
                        ? state.UseCode("device:" + account, call.Str("smsCode"))
                        : (string)action["type"] != "EnterCapcha"
                          || state.UseCode("captcha:" + call.Str("capchaId"), call.Str("capchaCode"));
                    if (!done)
                    {
                        throw new ApiFault(400, "Неверный код подтверждения");
                    }
                }
                else if (!call.Bool("isLocal") && (string)devices[0]["_password"] != call.Str("oldPassword"))
                {
                    throw new ApiFault(400, "Неверный текущий пароль устройства");
                }

                foreach (var device in devices)
                {
                    device["_password"] = call.Str("password");
                    device.Remove("_userAction");
                }

                return null;
            });

            // CreateDevicePhoneNumberMethod
            app.On(state, "POST", "devices/phones", call =>
            {
                var device = call.DeviceOfInput();
                var phone = new JsonObject
                {
                    ["id"] = ServerState.NewId("p"),
                    ["usageType"] = "main",
                    ["number"] = call.Str("number"),
                    ["deviceId"] = device["id"].DeepClone(),
                    ["userId"] = call.UserId,
                    ["isHidden"] = false
                };
                ((JsonArray)(device["phoneNumbers"] ??= new JsonArray())).Add(phone);
                return phone;
            });

            // UpdateDevicePhoneNumberMethod
            app.On(state, "PUT", "devices/phones", call =>
            {
                var id = call.Str("id");
                var phone = (call.DeviceOfInput()["phoneNumbers"] as JsonArray)?.OfType<JsonObject>()
                            .FirstOrDefault(p => (string)p["id"] == id)
                            ?? throw new ApiFault(404, "Номер телефона не найден");
                phone["number"] = call.Str("number");
                return phone;
            });

            // GetDeviceStateMethod
            app.On(state, "GET", "devices/state", call =>
                state.Map("states")[(string)call.DeviceOfInput()["id"]] ?? new JsonObject());

            // GetUserDevicePositionMethod: a list of one position, empty when it is unknown.
            app.On(state, "GET", "devices/position", call =>
            {
                var position = state.Map("positions")[(string)call.DeviceOfInput()["id"]];
                return position == null ? new JsonArray() : new JsonArray(position.DeepClone());
            });
        }

        public static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// A device for the catalog entry the login and password name. What the provider asks for
        /// comes back as a 412 user action: a provider choice, a device choice, a captcha, an SMS
        /// code; the request is repeated with the answer.
        /// </summary>
        private static JsonObject NewDevice(Call call)
        {
            var state = call.State;
            var login = call.Str("login");
            var entry = state.List("catalog").OfType<JsonObject>().FirstOrDefault(e => (string)e["login"] == login);
            if (entry == null || (string)entry["password"] != call.Str("password"))
            {
                throw new ApiFault(400, "Неверный логин или пароль устройства");
            }

            var account = "pa-" + login;
            if (call.Devices().Any(d => (string)d["providerAccountId"] == account))
            {
                throw new ApiFault(400, "Это устройство уже добавлено");
            }

            var providers = (entry["providers"] as JsonArray)?.Select(p => (string)p).ToList();
            var provider = call.Str("provider") ?? (providers == null ? (string)entry["provider"] : null);
            if (provider == null)
            {
                throw Action("Providers", "Выберите провайдера устройства", new JsonObject { ["providers"] = entry["providers"].DeepClone() });
            }

            var choices = entry["devices"] as JsonArray;
            var chosen = choices?.OfType<JsonObject>().FirstOrDefault(d => (string)d["externalId"] == call.Str("externalDeviceId"));
            if (choices != null && chosen == null)
            {
                throw Action("MultidevicesOrSelectToAdd", "Выберите устройство", new JsonObject { ["devices"] = choices.DeepClone() });
            }

            if ((bool?)entry["requireCapcha"] == true && !state.UseCode("captcha:" + call.Str("capchaId"), call.Str("capchaCode")))
            {
                var captchaId = state.NewCaptcha();
                throw Action("Capcha", "Введите код с картинки",
                    new JsonObject { ["capchaId"] = captchaId, ["capchaUri"] = call.BaseUrl + "captcha/" + captchaId });
            }

            if ((bool?)entry["requireSms"] == true && !state.UseCode("device:" + account, call.Str("smsCode")))
            {
                state.SendCode("device:" + account, (string)call.User["userName"]);
                throw Action("SMSCode", "Введите код из СМС, отправленного на ваш номер", new JsonObject());
            }

            var id = ServerState.NewId("d");
            var phone = call.Str("phoneNumber");
            var device = new JsonObject
            {
                ["id"] = id,
                ["name"] = (string)chosen?["name"] ?? (string)entry["name"],
                ["type"] = (string)chosen?["type"] ?? (string)entry["type"],
                ["provider"] = provider,
                ["providerAccountId"] = account,
                ["login"] = login,
                ["serialNumber"] = (string)chosen?["externalId"] ?? (string)entry["serialNumber"],
                ["created"] = Now(),
                ["phoneNumbers"] = string.IsNullOrEmpty(phone)
                    ? new JsonArray()
                    : new JsonArray(new JsonObject
                    {
                        ["id"] = ServerState.NewId("p"), ["usageType"] = "main", ["number"] = phone,
                        ["deviceId"] = id, ["userId"] = call.UserId, ["isHidden"] = false
                    }),
                ["_password"] = call.Str("password")
            };

            state.Map("states")[id] = entry["state"]?.DeepClone() ?? new JsonObject();
            if (entry["position"] != null)
            {
                var position = entry["position"].DeepClone();
                position["deviceId"] = id;
                state.Map("positions")[id] = position;
            }

            var template = SettingsEndpoints.TemplateOf(state, provider);
            state.Map("settings")[id] = template?["_defaults"]?.DeepClone() ?? new JsonArray();
            return device;
        }

        private static ApiFault Action(string type, string message, JsonObject body)
        {
            body["type"] = type;
            body["message"] = message;
            return new ApiFault(412, body);
        }
    }
}
