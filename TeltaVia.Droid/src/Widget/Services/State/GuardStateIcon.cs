/*
 * Named widget icon identifiers, each a shared instance of a small wrapper around an icon name
 * string. Other instances can still be built through the public constructor.
 */
namespace TeltaVia.Droid.Widget.Services.State
{
    public class GuardStateIcon
    {
        public GuardStateIcon(string icon)
        {
            Icon = icon;
        }

        public string Icon { get; }

        /// <summary>
        /// Its Icon is null rather than a name.
        /// </summary>
        public static GuardStateIcon Null = new GuardStateIcon(null);
        public static GuardStateIcon BlueLock = new GuardStateIcon("blue_lock");
        public static GuardStateIcon BlueGuard = new GuardStateIcon("blue_guard");
        public static GuardStateIcon RedKey = new GuardStateIcon("red_key");
        public static GuardStateIcon Valet = new GuardStateIcon("valet");
        public static GuardStateIcon BlueKey = new GuardStateIcon("blue_key");
        public static GuardStateIcon RedLock = new GuardStateIcon("red_lock");
        public static GuardStateIcon Shock = new GuardStateIcon("shock");
        public static GuardStateIcon Tilt = new GuardStateIcon("tilt");
        public static GuardStateIcon Park = new GuardStateIcon("park");
        public static GuardStateIcon Webasto = new GuardStateIcon("webasto");
        public static GuardStateIcon MainBatteryOff = new GuardStateIcon("main_battery_off");
        /// <summary>
        /// EngineLock maps to the name "blocking", which does not follow its field name.
        /// </summary>
        public static GuardStateIcon EngineLock = new GuardStateIcon("blocking");
    }
}
