/*
 * Holds one flag per state of the unit, all false on construction, with public setters so each can
 * be set on its own. DeviceState creates one instance and exposes it through its getter-only
 * MainStates property.
 */
namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// Main state flags read from the unit over Bluetooth.
    /// </summary>
    public class DeviceMainStates
    {
        public bool Alarm { get; set; }
        public bool Autostart { get; set; }
        public bool Valet { get; set; }
        public bool Ign { get; set; }
        public bool Guard { get; set; }
        public bool Webasto { get; set; }
        public bool Trunk { get; set; }
        public bool Hood { get; set; }
        public bool Door { get; set; }
        public bool Brake { get; set; }
        public bool HBrake { get; set; }
        public bool Hijack { get; set; }
        public bool Neutral { get; set; }
        public bool HandsFree { get; set; }
    }
}
