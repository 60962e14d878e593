namespace TeltaVia.Models.DrivingScore
{
    /// <summary>
    /// Today's driving score in percent, the counts of speeding, hard accelerations, hard brakes
    /// and sharp turns, and the user's place among UserCount drivers.
    /// </summary>
    public class DrivingScoreForDay
    {
        public int Score { get; set; }
        public int Speed { get; set; }
        public int Accelerations { get; set; }
        public int Brakes { get; set; }
        public int Turns { get; set; }
        public int Position { get; set; }
        public int UserCount { get; set; }
    }
}
