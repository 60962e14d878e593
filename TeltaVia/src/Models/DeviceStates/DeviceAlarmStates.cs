/*
 * Plain set of alarm flags read from the unit, one bool per alarm; each starts false by default
 * and holds no logic.
 */
namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// Alarm flags read from the unit over Bluetooth.
    /// </summary>
    public class DeviceAlarmStates
    {
        public bool Hijack { get; set; }
        public bool HBrake { get; set; }
        public bool Brake { get; set; }
        public bool Ign { get; set; }
        public bool Tilt { get; set; }
        public bool ShockHigh { get; set; }
        /// <summary>
        /// Two separate shock flags, so both levels can be set at once.
        /// </summary>
        public bool ShockLow { get; set; }
        public bool Door { get; set; }
        public bool Hood { get; set; }
        public bool Trunk { get; set; }
        public bool Move { get; set; }
    }
}
