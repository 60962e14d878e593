using System.Collections.Generic;
using TeltaVia.Api.Shared.Settings;

namespace TeltaVia.Api.Shared.Setting
{
    /// <summary>
    /// A device's setting values with its template (null when the template is unchanged).
    /// </summary>
    public class DeviceSettings
    {
        public List<SettingsItem> Settings { get; set; }

        public SettingsTemplate SettingsTemplate { get; set; }
    }
}
