namespace TeltaVia.Api.Shared.Event
{
    /// <summary>
    /// Text of an event and the provider that reported it.
    /// </summary>
    public class EventProviderInfo
    {
        public string Message { get; set; }

        public string ProviderName { get; set; }
    }
}
