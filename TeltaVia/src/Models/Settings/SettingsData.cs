using System;
using System.Collections.Generic;

namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// Device settings as loaded: the template, the values, and whether the load succeeded
    /// (Exception tells why not) together with the age of the cached values.
    /// </summary>
    public class SettingsData
    {
        public SettingsTemplate SettingsTemplate { get; set; }
        public List<SettingsItem> SettingsItems { get; set; }
        public bool Success { get; set; }
        public Exception Exception { get; set; }
        public DateTime? SettingsItemsCacheDateTime { get; set; }
        public bool IsSettingsItemsCacheExpired { get; set; }
    }
}
