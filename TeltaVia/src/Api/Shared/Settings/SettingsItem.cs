namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// The value of one device setting.
    /// </summary>
    public class SettingsItem
    {
        public string Code { get; set; }

        public string Value { get; set; }
    }
}
