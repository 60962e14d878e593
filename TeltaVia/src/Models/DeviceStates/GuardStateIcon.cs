/*
 * Wraps an icon image name so that guard states can share icon instances, with Null carrying a
 * null name for no icon. Icon is set once in the constructor and never changes afterwards.
 */
namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// Names a guard-state icon image; Null stands for no icon.
    /// </summary>
    public class GuardStateIcon
    {
        /// <summary>
        /// The constructor is public, so icons other than the static ones can be made; a null or
        /// whitespace name counts as no icon in GuardState.HasIcon2.
        /// </summary>
        public GuardStateIcon(string icon)
        {
            Icon = icon;
        }

        public string Icon { get; }

        public static readonly GuardStateIcon Null = new GuardStateIcon(null);
        public static readonly GuardStateIcon BlueLock = new GuardStateIcon("blue_lock");
        public static readonly GuardStateIcon BlueGuard = new GuardStateIcon("blue_guard");
        public static readonly GuardStateIcon RedKey = new GuardStateIcon("red_key");
        public static readonly GuardStateIcon Valet = new GuardStateIcon("valet");
        public static readonly GuardStateIcon BlueKey = new GuardStateIcon("blue_key");
        public static readonly GuardStateIcon RedLock = new GuardStateIcon("red_lock");
        public static readonly GuardStateIcon Shock = new GuardStateIcon("shock");
        public static readonly GuardStateIcon Tilt = new GuardStateIcon("tilt");
        public static readonly GuardStateIcon Park = new GuardStateIcon("park");
        public static readonly GuardStateIcon Webasto = new GuardStateIcon("webasto");
        public static readonly GuardStateIcon MainBatteryOff = new GuardStateIcon("main_battery_off");
        /// <summary>
        /// The field name and the image name differ here: EngineLock uses "blocking".
        /// </summary>
        public static readonly GuardStateIcon EngineLock = new GuardStateIcon("blocking");
    }
}
