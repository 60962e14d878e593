/*
 * Phone record linking a number to a device and a user, with a usage type and a hidden flag.
 */
namespace TeltaVia.Models.Device
{
    public class Phone
    {
        public string Id { get; set; }

        public string UsageType { get; set; }

        public string Number { get; set; }

        public string DeviceId { get; set; }

        public string UserId { get; set; }

        public bool IsHidden { get; set; }
    }
}
