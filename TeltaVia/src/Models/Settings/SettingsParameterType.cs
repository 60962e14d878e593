/*
 * Editor kinds; the default 0 is None, Checkbox is 1, Email is 7.
 */
namespace TeltaVia.Models.Settings
{
    public enum SettingsParameterType
    {
        None,
        Checkbox,
        Range,
        List,
        Bitmask,
        Text,
        Phone,
        Email
    }
}
