namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// A start timer of the device; DayOfWeek 0..6.
    /// </summary>
    public class SettingsTimer
    {
        public int DayOfWeek { get; set; }

        public int Hours { get; set; }

        public int Minutes { get; set; }

        public SettingsTimerPeriodType? Period { get; set; }

        public SettingsTimerType? Type { get; set; }
    }
}
