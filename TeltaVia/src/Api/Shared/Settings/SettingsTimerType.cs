namespace TeltaVia.Api.Shared.Settings
{
    /// <summary>
    /// What a timer starts on.
    /// </summary>
    public enum SettingsTimerType
    {
        None,
        Time,
        Temperature
    }
}
