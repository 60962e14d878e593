namespace TeltaVia.Api.Shared.User
{
    /// <summary>
    /// A device of the provider account that can be added.
    /// </summary>
    public class ExternalDevice
    {
        public string ExternalId { get; set; }

        public string Name { get; set; }
    }
}
