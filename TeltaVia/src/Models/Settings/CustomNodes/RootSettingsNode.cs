namespace TeltaVia.Models.Settings.CustomNodes
{
    /// <summary>
    /// The root of the settings tree: the page opened with no node.
    /// </summary>
    public class RootSettingsNode : SettingsNode
    {
    }
}
