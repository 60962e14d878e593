// Stand-in for the telematics server: its whole state, in memory, seeded from seed.json. Dated
// seed data is moved by whole days so that the seed's baseDate falls on today.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Server
{
    /// <summary>
    /// Sessions map each token to a user id and an expiry, and ExpireTokens ends every session at
    /// once. Codes for all purposes share one dictionary keyed by purpose and id, and UseCode
    /// removes a code once it matches.
    /// </summary>
    public class ServerState
    {
        private static readonly HashSet<string> DatedKeys = new HashSet<string>
        {
            "deviceTime", "time", "date", "created", "startTimestamp", "finishTimestamp", "timestamp",
            "startServiceDate", "endServiceDate", "finishDate"
        };

        private readonly Dictionary<string, (string UserId, DateTime Expires)> _tokens =
            new Dictionary<string, (string, DateTime)>();

        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();

        public ServerState(JsonObject seed, DateTime today)
        {
            Data = seed;
            TokenLifetime = TimeSpan.FromMinutes((double?)seed["tokenLifetimeMinutes"] ?? 1440);
            var days = (today.Date - DateTime.Parse((string)seed["baseDate"], CultureInfo.InvariantCulture)).Days;
            ShiftDates(seed, days);
        }

        public static ServerState Load(string seedPath)
        {
            return new ServerState(JsonNode.Parse(File.ReadAllText(seedPath)).AsObject(), DateTime.Today);
        }

        public JsonObject Data { get; }

        public TimeSpan TokenLifetime { get; set; }

        /// <summary>
        /// The last code texted to each phone number (the SMS stand-in also prints it).
        /// </summary>
        public Dictionary<string, string> LastSmsCode { get; } = new Dictionary<string, string>();

        public JsonArray List(string name)
        {
            return (JsonArray)(Data[name] ??= new JsonArray());
        }

        public JsonObject Map(string name)
        {
            return (JsonObject)(Data[name] ??= new JsonObject());
        }

        public static string NewId(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public string IssueToken(string userId)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = (userId, DateTime.UtcNow + TokenLifetime);
            return token;
        }

        /// <summary>
        /// The user a token belongs to, or null for an unknown or expired token.
        /// </summary>
        public JsonObject UserOf(string token)
        {
            if (token == null || !_tokens.TryGetValue(token, out var session) || session.Expires <= DateTime.UtcNow)
            {
                return null;
            }

            return List("users").OfType<JsonObject>().FirstOrDefault(u => (string)u["id"] == session.UserId);
        }

        public void ExpireTokens()
        {
            foreach (var token in _tokens.Keys.ToList())
            {
                _tokens[token] = (_tokens[token].UserId, DateTime.MinValue);
            }
        }

        /// <summary>
        /// Texts the code kept for the key to the phone, making one if there is none yet.
        /// </summary>
        public string SendCode(string key, string phone)
        {
            if (!_codes.TryGetValue(key, out var code))
            {
                code = Random.Shared.Next(1000, 10000).ToString(CultureInfo.InvariantCulture);
                _codes[key] = code;
            }

            LastSmsCode[phone] = code;
            Console.WriteLine($"[SMS] +{phone}: код {code}");
            return code;
        }

        /// <summary>
        /// True when the code matches the one kept for the key; a matched code is used up.
        /// </summary>
        public bool UseCode(string key, string code)
        {
            if (code == null || !_codes.TryGetValue(key, out var kept) || kept != code)
            {
                return false;
            }

            _codes.Remove(key);
            return true;
        }

        public string NewCaptcha()
        {
            var id = NewId("c");
            _codes["captcha:" + id] = Random.Shared.Next(10000, 100000).ToString(CultureInfo.InvariantCulture);
            Console.WriteLine($"[CAPTCHA] {id}: {_codes["captcha:" + id]}");
            return id;
        }

        /// <summary>
        /// With baseDate one day before today (days = 1), a number 0 under a dated key becomes
        /// 86400 and "2020-01-01T08:00:00" becomes "2020-01-02T08:00:00"; an object under a dated
        /// key has its string "value" shifted the same way.
        /// </summary>
        private static void ShiftDates(JsonNode node, int days)
        {
            if (node is JsonArray array)
            {
                foreach (var item in array)
                {
                    ShiftDates(item, days);
                }
            }

            if (node is not JsonObject obj)
            {
                return;
            }

            foreach (var (key, value) in obj.ToList())
            {
                if (!DatedKeys.Contains(key) || value is JsonArray)
                {
                    ShiftDates(value, days);
                    continue;
                }

                if (value is JsonObject parameter && long.TryParse((string)parameter["value"], out var unix))
                {
                    parameter["value"] = (unix + days * 86400L).ToString(CultureInfo.InvariantCulture);
                }
                else if (value is JsonValue number && number.TryGetValue(out long seconds))
                {
                    obj[key] = seconds + days * 86400L;
                }
                else if (value is JsonValue text && DateTime.TryParse((string)text, CultureInfo.InvariantCulture,
                             DateTimeStyles.None, out var date))
                {
                    obj[key] = date.AddDays(days).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
