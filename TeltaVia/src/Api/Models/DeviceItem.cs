using System;

namespace TeltaVia.Api.Models
{
    /// <summary>
    /// A device of an object; Type is "car", "moto" or "beacon".
    /// </summary>
    public class DeviceItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Provider { get; set; }

        public string ProviderAccountId { get; set; }

        public string Login { get; set; }

        public string SerialNumber { get; set; }

        public DateTime Created { get; set; }

        public PhoneItem[] PhoneNumbers { get; set; }
    }
}
