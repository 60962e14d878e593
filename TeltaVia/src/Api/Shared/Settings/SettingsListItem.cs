namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// One choice of a list or bitmask setting.
    /// </summary>
    public class SettingsListItem
    {
        public string Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
