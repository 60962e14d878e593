namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// Time timers start the engine, Temperature timers start the heater.
    /// </summary>
    public enum SettingsTimerType
    {
        None,
        Time,
        Temperature
    }
}
