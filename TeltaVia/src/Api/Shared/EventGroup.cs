namespace TeltaVia.Api.Shared
{
    /// <summary>
    /// What kind of source raised an event.
    /// </summary>
    public enum EventGroup
    {
        Command,
        System,
        Signalization,
        Configuration,
        SensorState
    }
}
