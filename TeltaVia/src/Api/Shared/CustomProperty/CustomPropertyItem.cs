namespace TeltaVia.Api.Shared.CustomProperty
{
    /// <summary>
    /// A named value, such as a sensor reading at an event.
    /// </summary>
    public class CustomPropertyItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
