namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// A setting's value as stored on the device, by parameter code.
    /// </summary>
    public class SettingsItem
    {
        public string Code { get; set; }
        public string Value { get; set; }
    }
}
