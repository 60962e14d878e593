/*
 * Mutable holder for a device's name, id string, selection flag and display text.
 */
namespace TeltaVia.Services.Bluetooth
{
    public class DeviceModel
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public bool IsSelected { get; set; }
        public string SelectedValueText { get; set; }
    }
}
