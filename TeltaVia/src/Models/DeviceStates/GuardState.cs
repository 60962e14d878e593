/*
 * Defines the fixed set of guard states as static instances, each pairing badge text with one or
 * two GuardStateIcon values. The constructor is private, so no other instances can exist and
 * comparing by reference is enough to tell states apart. Some states share text or icons. For
 * example, IgnitionOn and Ignition have the same text but different icons, so the instance, not
 * the text, identifies a state.
 */
namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// A guard or alarm state of the device with its badge text and icons. The states are the
    /// static instances below and are compared by reference.
    /// </summary>
    public class GuardState
    {
        /// <summary>
        /// A missing second icon becomes GuardStateIcon.Null rather than null, so Icon2 is never
        /// null and HasIcon2 can read Icon2.Icon directly.
        /// </summary>
        GuardState(string name, GuardStateIcon icon1, GuardStateIcon icon2 = null)
        {
            Name = name;
            Icon1 = icon1;
            Icon2 = icon2 ?? GuardStateIcon.Null;
        }

        public string Name { get; }
        public GuardStateIcon Icon1 { get; }
        public GuardStateIcon Icon2 { get; }
        /// <summary>
        /// True only for ValetPlusIgnitionOn and AutoStart, the two states built with a second
        /// icon; for every other state Icon2.Icon is null.
        /// </summary>
        public bool HasIcon2 => !string.IsNullOrWhiteSpace(Icon2.Icon);

        /// <summary>
        /// Unknown uses the Null icon, so its Icon1.Icon is null as well and a view showing it gets
        /// no image name.
        /// </summary>
        public static readonly GuardState Unknown = new GuardState("Неизвестно", GuardStateIcon.Null);
        public static readonly GuardState Guard = new GuardState("Охрана", GuardStateIcon.BlueLock);
        public static readonly GuardState PartialGuard = new GuardState("Частичная охрана", GuardStateIcon.BlueLock);
        public static readonly GuardState ActiveGuard = new GuardState("Активная охрана", GuardStateIcon.BlueGuard);
        public static readonly GuardState Valet = new GuardState("Сервисный режим", GuardStateIcon.Valet);
        public static readonly GuardState ValetPlusIgnitionOn = new GuardState("Сервисный режим, зажигание", GuardStateIcon.Valet, GuardStateIcon.BlueKey);
        public static readonly GuardState IgnitionOn = new GuardState("Зажигание", GuardStateIcon.BlueKey);
        public static readonly GuardState AutoStart = new GuardState("Автозапуск", GuardStateIcon.BlueLock, GuardStateIcon.BlueKey);
        public static readonly GuardState EngineLocked = new GuardState("Блокировка двигателя", GuardStateIcon.EngineLock);
        public static readonly GuardState Alarm = new GuardState("Тревога", GuardStateIcon.RedLock);
        public static readonly GuardState Webasto = new GuardState("Подогреватель", GuardStateIcon.Webasto);
        public static readonly GuardState Hijack = new GuardState("Антиограбление", GuardStateIcon.RedLock);
        public static readonly GuardState Move = new GuardState("Перемещение", GuardStateIcon.Tilt);
        public static readonly GuardState Brake = new GuardState("Тормоз", GuardStateIcon.Park);
        public static readonly GuardState Ignition = new GuardState("Зажигание", GuardStateIcon.RedKey);
        public static readonly GuardState Tilt = new GuardState("Наклон", GuardStateIcon.Tilt);
        public static readonly GuardState ShockHigh = new GuardState("Удар", GuardStateIcon.Shock);
        public static readonly GuardState ShockLow = new GuardState("Предупреждение удара", GuardStateIcon.Shock);
        public static readonly GuardState Hacking = new GuardState("Взлом", GuardStateIcon.RedLock);
        public static readonly GuardState MainBatteryOff = new GuardState("Отключение питания", GuardStateIcon.MainBatteryOff);
        /// <summary>
        /// The two mode states reuse the Guard and ActiveGuard icons, so only Name tells them apart
        /// on screen.
        /// </summary>
        public static readonly GuardState DraradorModeA = new GuardState("Режим A", GuardStateIcon.BlueLock);
        public static readonly GuardState DraradorModeB = new GuardState("Режим B", GuardStateIcon.BlueGuard);
    }
}
