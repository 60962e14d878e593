namespace TeltaVia.Api.Models
{
    /// <summary>
    /// A phone number of a device.
    /// </summary>
    public class PhoneItem
    {
        public string Id { get; set; }

        public string UsageType { get; set; }

        public string Number { get; set; }

        public string DeviceId { get; set; }

        public string UserId { get; set; }

        public bool IsHidden { get; set; }
    }
}
