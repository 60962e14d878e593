/*
 * Describes a SIM card service order and derives display values from its raw fields. The client
 * status gives both a sort rank and a Russian-language description. The Unix-timestamp service
 * dates become short-date strings.
 */
using TeltaVia.Api.Extensions;

namespace TeltaVia.Models.SimCard
{
    public class SimCardOrder
    {
        public string Id { get; set; }
        public string ObjectName { get; set; }
        public string ServiceType { get; set; }
        public string Number { get; set; }
        public bool IsNotHiddenPhoneNumber { get; set; }
        public string Status { get; set; }
        public string ClientStatus { get; set; }

        /// <summary>
        /// Computed on each read. For example, "paid" gives 2, while null or any other unlisted
        /// status gives 9, so those orders sort after the four known states.
        /// </summary>
        public int ClientStatusOrder => GetClientStatusOrder(ClientStatus);

        public string ClientStatusDescription => GetClientStatusDescription(ClientStatus);

        public long StartServiceDate { get; set; }

        /// <summary>
        /// The "d" pattern gives the current culture's short date.
        /// </summary>
        public string StartServiceDateString => StartServiceDate.FromUnixTimestamp().ToString("d");

        public long EndServiceDate { get; set; }

        public string EndServiceDateString => EndServiceDate.FromUnixTimestamp().ToString("d");

        private static int GetClientStatusOrder(string clientStatus)
        {
            return clientStatus switch
            {
                "created" => 1,
                "paid" => 2,
                "completed" => 3,
                "canceled" => 4,
                _ => 9
            };
        }

        private static string GetClientStatusDescription(string clientStatus)
        {
            return clientStatus switch
            {
                "created" => "В обработке",
                "paid" => "Оплата подтверждена",
                "completed" => "Исполнена",
                "canceled" => "Отменена",
                _ => clientStatus
            };
        }
    }
}
