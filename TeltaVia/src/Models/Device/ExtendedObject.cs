using System;

namespace TeltaVia.Models.Device
{
    /// <summary>
    /// An observable object of the user (a vehicle) with its devices.
    /// </summary>
    public class ExtendedObject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public ExtendedDevice[] Devices { get; set; }
    }
}
