namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// The settings tree of a device model: nodes, parameters and the timer groups it supports.
    /// </summary>
    public class SettingsTemplate
    {
        public string Id { get; set; }
        public string FirmwareVersion { get; set; }
        public string DeviceType { get; set; }
        public SettingsParameter[] Parameters { get; set; }
        public SettingsNode[] Nodes { get; set; }
        public string Provider { get; set; }
        public long? Created { get; set; }
        public long? Updated { get; set; }
        public string Title { get; set; }
        public string Generation { get; set; }
        public SettingsTimerGroup[] TimersSupport { get; set; }
    }
}
