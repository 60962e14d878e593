/*
 * Trip statistics for a From–To period. EngineTime is nullable, so missing engine data stays
 * distinct from zero, unlike the plain integer TravelTime.
 */
using System;
using TeltaVia.ViewModels;

namespace TeltaVia.Models.Stats
{
    public class StatsSummaryItemModel
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public decimal Distance { get; set; }
        public int TravelTime { get; set; }
        public decimal Speed { get; set; }
        public decimal MaxSpeed { get; set; }
        public decimal AverageSpeed { get; set; }
        public int? EngineTime { get; set; }
    }
}
