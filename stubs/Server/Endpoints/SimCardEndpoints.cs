// Stand-in for the telematics server: SIM card services, the user's SIM cards and service orders.
using System.Text.Json.Nodes;

namespace Server
{
    public static class SimCardEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // GetSimCardServiceMethod
            app.On(state, "GET", "simcard/services", call =>
            {
                call.DeviceOfInput();
                return state.List("simCardServices");
            });

            // GetSimCardDataMethod
            app.On(state, "GET", "simcard/data", call => new JsonObject
            {
                ["data"] = new JsonArray(Mine(state, "simCards", call).Select(c => c.DeepClone()).ToArray())
            });

            // GetSimCardOrderMethod
            app.On(state, "GET", "simcard/orders", call => new JsonObject
            {
                ["data"] = new JsonArray(Mine(state, "simCardOrders", call)
                    .Where(o => (string)o["serviceType"] == call.Str("serviceType"))
                    .Select(o => o.DeepClone()).ToArray())
            });

            // UpdateSimCardOrderMethod: an order without id is new; roaming and prolongation are paid
            // on the page the answer names.
            app.On(state, "PUT", "simcard/orders", call =>
            {
                var orders = state.List("simCardOrders");
                var toPay = new List<string>();
                foreach (var order in call.Array("orders").OfType<JsonObject>())
                {
                    var id = (string)order["id"];
                    var kept = Mine(state, "simCardOrders", call).FirstOrDefault(o => id != null && (string)o["id"] == id);
                    if (kept == null)
                    {
                        kept = order.DeepClone().AsObject();
                        kept["id"] = ServerState.NewId("ord");
                        kept["status"] = "new";
                        kept["clientStatus"] = "created";
                        kept["_userId"] = call.UserId;
                        orders.Add(kept);
                    }
                    else
                    {
                        kept["startServiceDate"] = order["startServiceDate"]?.DeepClone();
                        kept["endServiceDate"] = order["endServiceDate"]?.DeepClone();
                    }

                    if ((string)kept["serviceType"] is "roaming" or "prolongation")
                    {
                        toPay.Add((string)kept["id"]);
                    }
                }

                return new JsonObject
                {
                    ["paymentUri"] = toPay.Count == 0 ? null : call.BaseUrl + "payments/" + string.Join(",", toPay)
                };
            });
        }

        private static IEnumerable<JsonObject> Mine(ServerState state, string list, Call call)
        {
            return state.List(list).OfType<JsonObject>().Where(o => (string)o["_userId"] == call.UserId);
        }
    }
}
