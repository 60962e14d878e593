namespace TeltaVia.Models.DrivingScore
{
    /// <summary>
    /// Period of the driving score history; Period is a range the user picks.
    /// </summary>
    public enum PeriodType
    {
        Week,
        Month,
        Year,
        Period
    }
}
