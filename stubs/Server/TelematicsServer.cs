// Stand-in for the telematics server: builds the web app, one endpoint per TeltaVia.Api method
// class, at the path and verb that class sends to. Authenticated calls carry
// "Authorization: Bearer {token}"; an unknown or expired token answers 401. Errors answer
// {"values": [text]}.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Server
{
    public static class TelematicsServer
    {
        private static readonly JsonSerializerOptions JsonOptions =
            new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Builds the server from the command line (--urls) with the seed beside the assembly, or
        /// the given one.
        /// </summary>
        public static WebApplication Build(string[] args, string seedPath = null)
        {
            var state = ServerState.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(state);
            var app = builder.Build();

            UserEndpoints.Map(app, state);
            ObjectEndpoints.Map(app, state);
            CommandEndpoints.Map(app, state);
            EventEndpoints.Map(app, state);
            GeoEndpoints.Map(app, state);
            SettingsEndpoints.Map(app, state);
            StatsEndpoints.Map(app, state);
            SimCardEndpoints.Map(app, state);
            return app;
        }

        /// <summary>
        /// Starts a server in this process on the url (port 0: any free port) and gives the
        /// address it listens on. It watches no configuration file, so that many can run in one
        /// process.
        /// </summary>
        public static async Task<(WebApplication App, string Url)> StartAsync(string url = "http://127.0.0.1:0",
            string seedPath = null)
        {
            var app = Build(new[] { "--urls", url, "--hostBuilder:reloadConfigOnChange", "false" }, seedPath);
            await app.StartAsync();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()
                .Addresses.First();
            return (app, address.TrimEnd('/') + "/");
        }

        public static ServerState State(this WebApplication app)
        {
            return app.Services.GetRequiredService<ServerState>();
        }

        /// <summary>
        /// Registers a handler. Its result is sent as JSON (null: an empty 200 answer); an ApiFault
        /// becomes its status and body. Handlers run one at a time.
        /// </summary>
        public static void On(this WebApplication app, ServerState state, string verb, string path,
            Func<Call, JsonNode> handler, bool anonymous = false)
        {
            app.MapMethods("/" + path, new[] { verb }, async (HttpContext http) =>
            {
                var input = await ReadInputAsync(http.Request);
                lock (state)
                {
                    try
                    {
                        var user = state.UserOf(GetToken(http.Request));
                        if (user == null && !anonymous)
                        {
                            throw new ApiFault(401, "Сессия истекла, войдите снова");
                        }

                        var result = handler(new Call(state, http, input, user));
                        return result == null
                            ? Results.Ok()
                            : Results.Text(Public(result).ToJsonString(JsonOptions), "application/json");
                    }
                    catch (ApiFault fault)
                    {
                        return Results.Text(fault.Body.ToJsonString(JsonOptions), "application/json", statusCode: fault.Status);
                    }
                }
            });
        }

        /// <summary>
        /// A copy without the server's own fields (names starting with "_").
        /// </summary>
        public static JsonNode Public(JsonNode node)
        {
            var copy = node?.DeepClone();
            Strip(copy);
            return copy;
        }

        private static void Strip(JsonNode node)
        {
            if (node is JsonArray array)
            {
                foreach (var item in array)
                {
                    Strip(item);
                }
            }
            else if (node is JsonObject obj)
            {
                foreach (var (key, value) in obj.ToList())
                {
                    if (key.StartsWith('_'))
                    {
                        obj.Remove(key);
                    }
                    else
                    {
                        Strip(value);
                    }
                }
            }
        }

        private static string GetToken(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.Ordinal) ? header.Substring(7) : null;
        }

        private static async Task<JsonObject> ReadInputAsync(HttpRequest request)
        {
            var input = new JsonObject(new JsonNodeOptions { PropertyNameCaseInsensitive = true });
            foreach (var (key, value) in request.Query)
            {
                input[key] = value.ToString();
            }

            if (request.ContentLength > 0 || request.Headers.TransferEncoding.Count > 0)
            {
                if (await JsonNode.ParseAsync(request.Body) is JsonObject body)
                {
                    foreach (var (key, value) in body.ToList())
                    {
                        body.Remove(key);
                        input[key] = value;
                    }
                }
            }

            return input;
        }
    }
}
