namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// A category (its own page) or section (a group on its parent's page) of the settings tree.
    /// </summary>
    public class SettingsNode
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string SettingsTemplateId { get; set; }
        public SettingsNodeType Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public string Icon { get; set; }
    }
}
