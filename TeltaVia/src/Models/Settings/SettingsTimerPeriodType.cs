/*
 * Timer repeat kinds; with no None member, the default 0 is OneTime.
 */
namespace TeltaVia.Models.Settings
{
    public enum SettingsTimerPeriodType
    {
        OneTime,
        EveryDay,
        EveryWeek
    }
}
