namespace TeltaVia.Models.Settings.CustomNodes
{
    /// <summary>
    /// Opens the settings of the launcher shortcuts.
    /// </summary>
    public class AppActionsSettingsNode : CustomSettingsNode
    {
    }
}
