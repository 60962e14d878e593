using System.Collections.Generic;

namespace TeltaVia.Models.SimCard
{
    /// <summary>
    /// A SIM-card service offered for the device (roaming, freezing, prolongation ...); Parameters
    /// holds its service-specific values, such as "roamingRatePerDay".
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
