using System;

namespace TeltaVia.Api.Shared.Stats
{
    /// <summary>
    /// Mileage and speeds over a period; times in seconds.
    /// </summary>
    public class StatsSummaryItem
    {
        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public decimal Distance { get; set; }

        public decimal Speed { get; set; }

        public decimal AverageSpeed { get; set; }

        public decimal MaxSpeed { get; set; }

        public int TravelTime { get; set; }

        public int? EngineTime { get; set; }
    }
}
