using System;

namespace TeltaVia.Models.Device
{
    /// <summary>
    /// A device of an object: its provider and account, login, serial number for the Bluetooth
    /// link and phone numbers. Type is lower case ("car", "moto", "beacon").
    /// </summary>
    public class ExtendedDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Provider { get; set; }
        public string ProviderAccountId { get; set; }
        public string Login { get; set; }
        public string SerialNumber { get; set; }
        public DateTime Created { get; set; }
        public Phone[] PhoneNumbers { get; set; }
    }
}
