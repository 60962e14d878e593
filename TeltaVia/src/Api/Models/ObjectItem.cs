using System;

namespace TeltaVia.Api.Models
{
    /// <summary>
    /// An observable object (a vehicle) with its devices.
    /// </summary>
    public class ObjectItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime Created { get; set; }

        public DeviceItem[] Devices { get; set; }
    }
}
