/*
 * Message carrying a device identifier as a string.
 */
namespace TeltaVia.Messages
{
    public class DeviceSelectedMessage
    {
        public string DeviceId { get; set; }
    }
}
