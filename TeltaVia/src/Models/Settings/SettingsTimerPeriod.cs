namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// A timer period as a picker item.
    /// </summary>
    public class SettingsTimerPeriod
    {
        public SettingsTimerPeriod(SettingsTimerPeriodType type, string name)
        {
            Type = type;
            Name = name;
        }

        public SettingsTimerPeriodType? Type { get; }
        public string Name { get; }
    }
}
