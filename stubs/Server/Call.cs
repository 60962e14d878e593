// Stand-in for the telematics server: one request as a handler sees it (the caller, the request's
// values from the query or the JSON body, and lookups of what the caller may touch).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public class Call
    {
        public Call(ServerState state, HttpContext http, JsonObject input, JsonObject user)
        {
            State = state;
            Http = http;
            Input = input;
            User = user;
        }

        public ServerState State { get; }

        public HttpContext Http { get; }

        public JsonObject Input { get; }

        /// <summary>
        /// The signed-in user; null on the calls made before signing in.
        /// </summary>
        public JsonObject User { get; }

        public string UserId => (string)User["id"];

        public string BaseUrl => $"{Http.Request.Scheme}://{Http.Request.Host}/";

        public string Str(string name)
        {
            var value = Input[name];
            return value == null ? null
                : value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString();
        }

        public long Long(string name)
        {
            return long.Parse(Str(name), CultureInfo.InvariantCulture);
        }

        public bool Bool(string name)
        {
            return bool.TryParse(Str(name), out var value) && value;
        }

        public DateTime Date(string name)
        {
            return DateTime.Parse(Str(name), CultureInfo.InvariantCulture);
        }

        public JsonArray Array(string name)
        {
            return Input[name] as JsonArray ?? new JsonArray();
        }

        public IEnumerable<JsonObject> Objects()
        {
            return State.List("objects").OfType<JsonObject>().Where(o => (string)o["_userId"] == UserId);
        }

        public JsonObject Object(string id)
        {
            return Objects().FirstOrDefault(o => (string)o["id"] == id)
                   ?? throw new ApiFault(404, "Объект не найден");
        }

        public IEnumerable<JsonObject> Devices()
        {
            return Objects().SelectMany(o => o["devices"].AsArray().OfType<JsonObject>());
        }

        /// <summary>
        /// The caller's device by id. A device whose provider account waits for an action of the user
        /// answers 412 with that action until ChangeDevicePassword completes it.
        /// </summary>
        public JsonObject Device(string id)
        {
            var device = Devices().FirstOrDefault(d => (string)d["id"] == id)
                         ?? throw new ApiFault(404, "Устройство не найдено");

            if (device["_userAction"] is JsonObject action)
            {
                var body = (JsonObject)TelematicsServer.Public(action);
                var account = (string)device["providerAccountId"];
                if ((string)action["type"] == "EnterSms")
                {
                    State.SendCode("device:" + account, (string)User["userName"]);
                }
                else if ((string)action["type"] == "EnterCapcha")
                {
                    var captchaId = State.NewCaptcha();
                    body["capchaId"] = captchaId;
                    body["capchaUri"] = BaseUrl + "captcha/" + captchaId;
                }

                throw new ApiFault(412, body);
            }

            return device;
        }

        public JsonObject DeviceOfInput()
        {
            return Device(Str("deviceId"));
        }

        /// <summary>
        /// The caller's devices of a provider account (404 when there is none).
        /// </summary>
        public List<JsonObject> AccountDevices(string providerAccountId)
        {
            var devices = Devices().Where(d => (string)d["providerAccountId"] == providerAccountId).ToList();
            return devices.Count > 0 ? devices : throw new ApiFault(404, "Учетная запись устройства не найдена");
        }
    }
}
