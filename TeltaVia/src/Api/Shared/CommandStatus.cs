namespace TeltaVia.Api.Shared
{
    /// <summary>
    /// State of a command sent to a device.
    /// </summary>
    public class CommandStatus
    {
        public string Id { get; set; }

        public string Status { get; set; }
    }
}
