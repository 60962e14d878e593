/*
 * Decodes the BLE state package, identified by a first byte of 0x20, into the shared DeviceState's
 * main and alarm flags. Most bytes are bit fields read through a one-byte BitArray, where index 0
 * is the least significant bit. The guard-state byte is compared as a whole value instead.
 * Properties that the package does not cover keep whatever earlier packages set.
 */
using System.Collections;
using System.Linq;
using TeltaVia.Models.DeviceStates;

namespace TeltaVia.Services.Bluetooth.Handlers
{
    public class StatePackageHandler : IBlePackageHandler
    {
        public const byte PACKAGE_NUMBER = 0x20;

        public const int PACKAGE_NUMBER_INDEX = 0;
        public const int SENSORS_STATE_INDEX = 1;
        public const int PERIMITER_STATE_INDEX = 2;
        public const int DIAG_DATA_FLAGS_INDEX = 3;
        public const int DIAG_DATA_FLAGS_INDEX2 = 4;
        public const int DIAG_DATA_FLAGS_INDEX3 = 5;
        public const int DIAG_DATA_GUARD_STATE_INDEX = 6;
        public const int DIAG_DATA_ENGINE_STATE_INDEX = 7;
        public const int DIAG_DATA_WEBASTO_STATE_INDEX = 8;
        public const int DIAG_DATA_ALERTS_SENSORS_INDEX = 9;
        public const int DIAG_DATA_ALERTS_PERIMETER_INDEX = 10;
        public const int DIAG_DATA_TIMESTAMP_INDEX = 11;

        /// <summary>
        /// Bit positions within byte 1, the sensors byte; only the first four are read.
        /// </summary>
        public const int SENSOR_SHOCK_LOW = 0;
        public const int SENSOR_SHOCK_HIGH = 1;
        public const int SENSOR_TILT = 2;
        public const int SENSOR_MOVE = 3;
        public const int SENSOR_LEVEL1 = 4;
        public const int SENSOR_LEVEL2 = 5;
        public const int SENSOR_DOOR = 6;

        /// <summary>
        /// Bit positions within byte 2, the perimeter byte.
        /// </summary>
        public const int BRAKE_INDEX = 0;
        public const int DOORS_INDEX = 1;
        public const int PBRAKE_INDEX = 2;
        public const int TRANSMISSION_INDEX = 3;
        public const int HOOD_INDEX = 4;
        public const int IGN_INDEX = 5;
        public const int TRUNK_INDEX = 6;
        public const int ALERT_INDEX = 7;

        /// <summary>
        /// Bit positions within a flags byte: FLAG_ANTI_HIJACK and FLAG_NEUTRAL are read from byte
        /// 3 and FLAG_HANDS_FREE from byte 5, so the groups repeat numbers.
        /// </summary>
        public const int FLAG_ENGINE_RUNNING = 0;
        public const int FLAG_ENGINE_BLOCKED = 1;
        public const int FLAG_MOVING_ALLOWED = 2;
        public const int FLAG_ANTI_HIJACK = 3;
        public const int FLAG_ANTI_HIJACK_TAG = 4;
        public const int FLAG_TAG = 5;
        public const int FLAG_NEUTRAL = 6;
        public const int FLAG_TT_RUNNING = 7;

        public const int FLAG_LOCK = 0;
        public const int FLAG_LOW_VBAT = 1;
        public const int FLAG_GPS_COORD_PRESENT = 2;
        public const int FLAG_LOW_SIM_BALANCE = 3;
        public const int FLAG_IGN_SUPPORT = 4;
        public const int FLAG_GSM_LINK = 5;
        public const int FLAG_GSM_ROAMING = 6;
        public const int FLAG_USB_CONNECTED = 7;

        public const int FLAG_GPRS_LINK = 0;
        public const int FLAG_BLE_EN = 1;
        public const int FLAG_HANDS_FREE = 2;
        public const int FLAG_ANTI_HIJACK_TAG_EN = 3;
        public const int FLAG_TAG_LOW_BATTERY = 4;

        /// <summary>
        /// Reads indexes 1 to 8, so a package needs at least 9 bytes, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void Handle(byte[] data, DeviceState state)
        {
            BitArray bitData, sensorsData, principalStateData, webastoData, ignData, flags3Data;

            // For example, a perimeter byte of 0x22 sets bits 1 and 5, which makes Door and Ign
            // true and the other perimeter flags false.
            principalStateData = new BitArray(new byte[] { data[PERIMITER_STATE_INDEX] });

            state.MainStates.Brake = principalStateData.Get(BRAKE_INDEX);
            state.MainStates.Door = principalStateData.Get(DOORS_INDEX);
            state.MainStates.HBrake = principalStateData.Get(PBRAKE_INDEX);
            state.MainStates.Hood = principalStateData.Get(HOOD_INDEX);
            state.MainStates.Ign = principalStateData.Get(IGN_INDEX);
            state.MainStates.Trunk = principalStateData.Get(TRUNK_INDEX);
            // Guard is true for a guard state of 1 or 9, Valet for 6 and Alarm for 7, so at most
            // one of the three holds for a given package.
            state.MainStates.Guard = data[DIAG_DATA_GUARD_STATE_INDEX] == 1 || data[DIAG_DATA_GUARD_STATE_INDEX] == 9;
            state.MainStates.Valet = data[DIAG_DATA_GUARD_STATE_INDEX] == 6;
            state.MainStates.Alarm = data[DIAG_DATA_GUARD_STATE_INDEX] == 7;

            sensorsData = new BitArray(new byte[] { data[SENSORS_STATE_INDEX] });

            state.AlarmStates.ShockLow = sensorsData.Get(SENSOR_SHOCK_LOW);
            state.AlarmStates.ShockHigh = sensorsData.Get(SENSOR_SHOCK_HIGH);
            state.AlarmStates.Tilt = sensorsData.Get(SENSOR_TILT);
            state.AlarmStates.Move = sensorsData.Get(SENSOR_MOVE);
            // The perimeter alarm flags copy the perimeter bits only while Alarm is true, which is
            // why MainStates.Alarm must be set first. With a guard state of 7 and a perimeter byte
            // of 0x22, AlarmStates.Door and AlarmStates.Ign become true.
            state.AlarmStates.Brake = state.MainStates.Alarm && principalStateData.Get(BRAKE_INDEX);
            state.AlarmStates.Door = state.MainStates.Alarm && principalStateData.Get(DOORS_INDEX);
            state.AlarmStates.HBrake = state.MainStates.Alarm && principalStateData.Get(PBRAKE_INDEX);
            state.AlarmStates.Hood = state.MainStates.Alarm && principalStateData.Get(HOOD_INDEX);
            state.AlarmStates.Ign = state.MainStates.Alarm && principalStateData.Get(IGN_INDEX);
            state.AlarmStates.Trunk = state.MainStates.Alarm && principalStateData.Get(TRUNK_INDEX);

            webastoData = new BitArray(new byte[] { data[DIAG_DATA_WEBASTO_STATE_INDEX] });
            // The test needs bit 0 set and bit 1 clear: a byte of 0x01 gives true, while 0x02 and
            // 0x03 give false. The engine byte below uses the same test for Autostart.
            state.MainStates.Webasto = webastoData.Get(0) && !webastoData.Get(1);

            ignData = new BitArray(new byte[] { data[DIAG_DATA_ENGINE_STATE_INDEX] });
            state.MainStates.Autostart = ignData.Get(0) && !ignData.Get(1);

            bitData = new BitArray(new byte[] { data[DIAG_DATA_FLAGS_INDEX] });
            state.MainStates.Hijack = bitData.Get(FLAG_ANTI_HIJACK);
            state.MainStates.Neutral = bitData.Get(FLAG_NEUTRAL);

            flags3Data = new BitArray(new byte[] { data[DIAG_DATA_FLAGS_INDEX3] });
            state.MainStates.HandsFree = flags3Data.Get(FLAG_HANDS_FREE);
        }

        /// <summary>
        /// Only the first byte is checked, not the 9-byte length that Handle needs; an empty
        /// package returns false before indexing.
        /// </summary>
        public bool IsApropriate(byte[] data)
        {
            return data.Any() && data[PACKAGE_NUMBER_INDEX] == PACKAGE_NUMBER;
        }
    }
}
