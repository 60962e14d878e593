namespace TeltaVia.Models.Events
{
    /// <summary>
    /// Event categories used by the events filter.
    /// </summary>
    public enum EventType
    {
        None,
        Alarm,
        Action,
        Contacts,
        System,
        Status
    }
}
