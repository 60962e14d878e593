namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// How often a timer fires.
    /// </summary>
    public enum SettingsTimerPeriodType
    {
        OneTime,
        EveryDay,
        EveryWeek
    }
}
