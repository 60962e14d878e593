using System.Collections.Generic;

namespace TeltaVia.Api.Shared.SimCard
{
    /// <summary>
    /// A service offered for SIM cards (roaming, freeze, prolongation, osago).
    /// </summary>
    public class SimCardService
    {
        public string Id { get; set; }

        public string ServiceType { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        public bool IsClientsOnly { get; set; }

        public Dictionary<string, string> Parameters { get; set; }
    }
}
