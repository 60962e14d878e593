namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// A category or section of the settings tree.
    /// </summary>
    public class SettingsNode
    {
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string SettingsTemplateId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public SettingsNodeType Type { get; set; }

        public int Order { get; set; }
    }
}
