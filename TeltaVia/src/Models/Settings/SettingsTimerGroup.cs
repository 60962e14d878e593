namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// Timers of one type shown on the settings node GroupId.
    /// </summary>
    public class SettingsTimerGroup
    {
        public string GroupId { get; set; }
        public SettingsTimerType Type { get; set; }
    }
}
