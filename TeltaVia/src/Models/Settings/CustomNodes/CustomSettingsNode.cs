namespace TeltaVia.Models.Settings.CustomNodes
{
    /// <summary>
    /// A node the app adds to the settings root to open one of its own settings pages.
    /// </summary>
    public abstract class CustomSettingsNode : SettingsNode
    {
        public bool IsEnabled { get; set; }
    }
}
