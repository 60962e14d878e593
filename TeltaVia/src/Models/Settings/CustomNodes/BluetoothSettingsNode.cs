namespace TeltaVia.Models.Settings.CustomNodes
{
    /// <summary>
    /// Opens the settings of the Bluetooth link.
    /// </summary>
    public class BluetoothSettingsNode : CustomSettingsNode
    {
    }
}
