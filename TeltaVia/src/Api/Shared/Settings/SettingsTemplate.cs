using System.Collections.Generic;

namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// The settings a device type has, arranged in nodes. Created and Updated are Unix seconds.
    /// </summary>
    public class SettingsTemplate
    {
        public string Id { get; set; }

        public string FirmwareVersion { get; set; }

        public string DeviceType { get; set; }

        public string Provider { get; set; }

        public string Title { get; set; }

        public string Generation { get; set; }

        public List<SettingsParameter> Parameters { get; set; }

        public List<SettingsNode> Nodes { get; set; }

        public List<SettingsTimerGroup> TimersSupport { get; set; }

        public long? Created { get; set; }

        public long? Updated { get; set; }
    }
}
