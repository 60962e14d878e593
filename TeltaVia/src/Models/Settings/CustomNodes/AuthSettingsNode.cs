namespace TeltaVia.Models.Settings.CustomNodes
{
    /// <summary>
    /// Opens the settings of the account, control phones and C-code.
    /// </summary>
    public class AuthSettingsNode : CustomSettingsNode
    {
    }
}
