namespace TeltaVia.Api.Shared.SimCard
{
    /// <summary>
    /// An order of a SIM card service; dates in Unix seconds.
    /// </summary>
    public class SimCardOrder
    {
        public string Id { get; set; }

        public string ServiceType { get; set; }

        public string Number { get; set; }

        public string Status { get; set; }

        public string ClientStatus { get; set; }

        public long StartServiceDate { get; set; }

        public long EndServiceDate { get; set; }
    }
}
