namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// Kind of settings node.
    /// </summary>
    public enum SettingsNodeType
    {
        None,
        Category,
        Section
    }
}
