/*
 * Summary figures for an optional date: decimal speeds and distance, plus integer travel and
 * engine amounts.
 */
using System;

namespace TeltaVia.Models.Stats
{
    public class StatsSummaryItemAggregation
    {
        public DateTime? Date { get; set; }
        public decimal MaxSpeed { get; set; }
        public decimal Distance { get; set; }
        public decimal AverageSpeed { get; set; }
        public int TravelTime { get; set; }
        public int Engine { get; set; }
    }
}
