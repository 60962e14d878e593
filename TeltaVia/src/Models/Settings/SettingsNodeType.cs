/*
 * Node kinds; None is 0, so an unset Type reads as None.
 */
namespace TeltaVia.Models.Settings
{
    public enum SettingsNodeType
    {
        None,
        Category,
        Section
    }
}
