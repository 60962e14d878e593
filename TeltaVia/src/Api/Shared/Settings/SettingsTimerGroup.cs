namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// A settings node that has timers.
    /// </summary>
    public class SettingsTimerGroup
    {
        public string GroupId { get; set; }

        public SettingsTimerType? Type { get; set; }
    }
}
