/*
 * Decodes the telemetry package, identified by a first byte of 0x21, into the shared DeviceState's
 * additional states: two temperatures, battery voltage, signal quality and balance.
 */
using System;
using System.Linq;
using TeltaVia.Models.DeviceStates;

namespace TeltaVia.Services.Bluetooth.Handlers
{
    public class TelemetryPackageHandler : IBlePackageHandler
    {
        public const int PACKAGE_NUMBER = 0x21;

        public const int PACKAGE_NUMBER_INDEX = 0;
        public const int TEMP_ENGIN_INDEX = 1;
        public const int TEMP_BOARD_INDEX = 2;
        public const int VBAT_INDEX = 3;
        public const int GSM_QUALITY_INDEX = 4;
        public const int ACC_STATE_INDEX = 5;
        public const int RPM_INDEX = 6;
        public const int RPM2_INDEX = 7;
        public const int BALANCE_INDEX = 8;
        public const int BALANCE_LENGTH = 4;
        public const int TIMESTAMP_INDEX = 9;

        /// <summary>
        /// Compared against the byte read as sbyte, so a raw 0x80 becomes null instead of a
        /// temperature.
        /// </summary>
        private const int SENSOR_MISSED_VALUE = -128;

        public void Handle(byte[] data, DeviceState state)
        {
            var additionalStates = state.AdditionalStates;
            byte[] balanceBytes;
            // The byte is reinterpreted as signed, so a raw 0xEC gives -20.
            additionalStates.TemperatureEngine =
                (sbyte) data[TEMP_ENGIN_INDEX] != SENSOR_MISSED_VALUE ? (float?) (sbyte) data[TEMP_ENGIN_INDEX] : null;
            additionalStates.TemperatureIn =
                (sbyte) data[TEMP_BOARD_INDEX] != SENSOR_MISSED_VALUE ? (float?) (sbyte) data[TEMP_BOARD_INDEX] : null;
            // The voltage byte is stored in tenths, so 125 gives 12.5.
            additionalStates.Voltage = data[VBAT_INDEX]/10f;
            additionalStates.Gsm = data[GSM_QUALITY_INDEX];
            // Bytes 8 to 11 form an Int32 in the machine's byte order, which is then divided by
            // 100, so 12345 gives 123.45. With fewer than 12 bytes, BitConverter throws
            // ArgumentException.
            balanceBytes = data.Skip(BALANCE_INDEX).Take(BALANCE_LENGTH).ToArray();
            additionalStates.Balance = BitConverter.ToInt32(balanceBytes, 0)/100f;
        }

        public bool IsApropriate(byte[] data)
        {
            return data.Any() && data[PACKAGE_NUMBER_INDEX] == PACKAGE_NUMBER;
        }
    }
}
