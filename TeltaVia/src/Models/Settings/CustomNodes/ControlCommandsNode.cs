namespace TeltaVia.Models.Settings.CustomNodes
{
    /// <summary>
    /// Opens the settings of the quick-access commands.
    /// </summary>
    public class ControlCommandsNode : CustomSettingsNode
    {
    }
}
