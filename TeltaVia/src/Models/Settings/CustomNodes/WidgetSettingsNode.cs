namespace TeltaVia.Models.Settings.CustomNodes
{
    /// <summary>
    /// Opens the settings of the home-screen widget.
    /// </summary>
    public class WidgetSettingsNode : CustomSettingsNode
    {
    }
}
