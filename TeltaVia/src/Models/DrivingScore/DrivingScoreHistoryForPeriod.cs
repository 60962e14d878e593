using System.Collections.Generic;

namespace TeltaVia.Models.DrivingScore
{
    /// <summary>
    /// Scores over a period, one item per day or month.
    /// </summary>
    public class DrivingScoreHistoryForPeriod
    {
        public List<DrivingScoreHistoryItem> Items { get; set; } = new List<DrivingScoreHistoryItem>();
    }
}
