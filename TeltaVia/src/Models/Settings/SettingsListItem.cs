namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// One choice of a list or bitmask parameter; Code is its value.
    /// </summary>
    public class SettingsListItem
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
