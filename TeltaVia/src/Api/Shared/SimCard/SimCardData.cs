namespace TeltaVia.Api.Shared.SimCard
{
    /// <summary>
    /// A SIM card of the user; Date and FinishDate in Unix seconds.
    /// </summary>
    public class SimCardData
    {
        public string Code { get; set; }

        public string Number { get; set; }

        public string Client { get; set; }

        public string ClientPhone { get; set; }

        public string CarName { get; set; }

        public string Branch { get; set; }

        public string BranchId { get; set; }

        public string Access { get; set; }

        public string Tariff { get; set; }

        public long Date { get; set; }

        public long FinishDate { get; set; }
    }
}
