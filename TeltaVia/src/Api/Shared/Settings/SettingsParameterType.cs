namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// How a setting is edited.
    /// </summary>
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
