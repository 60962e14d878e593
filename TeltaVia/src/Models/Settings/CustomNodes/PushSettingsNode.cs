namespace TeltaVia.Models.Settings.CustomNodes
{
    /// <summary>
    /// Opens the settings of the push notifications.
    /// </summary>
    public class PushSettingsNode : CustomSettingsNode
    {
    }
}
