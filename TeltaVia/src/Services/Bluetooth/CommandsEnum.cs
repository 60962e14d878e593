namespace TeltaVia.Services.Bluetooth
{
    /// <summary>
    /// One-byte commands of the alarm unit's control characteristic; the unit echoes the byte in
    /// its reply. USER_CMD_NONE marks a command with no Bluetooth equivalent and is never sent.
    /// </summary>
    public enum CommandsEnum : byte
    {
        USER_CMD_NONE = 0x00,
        USER_CMD_ARM = 0x01,
        USER_CMD_DISARM = 0x02,
        USER_CMD_ENGINE_START = 0x03,
        USER_CMD_ENGINE_STOP = 0x04,
        USER_CMD_SERVICE_ON = 0x05,
        USER_CMD_SERVICE_OFF = 0x06,
        USER_CMD_ANTIROBBERY_ON = 0x07,
        USER_CMD_ANTIROBBERY_OFF = 0x08,
        USER_CMD_SIGNAL = 0x09,
        USER_CMD_PANIC = 0x0A,
        USER_CMD_ENG_HEAT_START = 0x0B,
        USER_CMD_ENG_HEAT_STOP = 0x0C,
        USER_CMD_UNLOCK = 0x0D,
        USER_CMD_LOCK = 0x0E,
        USER_CMD_TRUNK_OPEN = 0x0F,
        USER_CMD_HANDS_FREE_ON = 0x10,
        USER_CMD_HANDS_FREE_OFF = 0x11,
        USER_CMD_GPS_COORD_GET = 0x12,
        USER_CMD_BALANCE_GET = 0x13
    }
}
