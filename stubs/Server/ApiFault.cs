// Stand-in for the telematics server: an error answer (status and JSON body) raised by a handler.
using System.Text.Json.Nodes;

namespace Server
{
    public class ApiFault : Exception
    {
        public ApiFault(int status, JsonNode body) : base(body?.ToJsonString())
        {
            Status = status;
            Body = body;
        }

        public ApiFault(int status, string message)
            : this(status, new JsonObject { ["values"] = new JsonArray(message) })
        {
        }

        public int Status { get; }

        public JsonNode Body { get; }
    }
}
