namespace TeltaVia.Models.DrivingScore
{
    /// <summary>
    /// The score in percent for one day or month starting at TimeStamp (Unix seconds).
    /// </summary>
    public class DrivingScoreHistoryItem
    {
        public int Score { get; set; }
        public long TimeStamp { get; set; }
    }
}
