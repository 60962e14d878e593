/*
 * Defines the string keys of push notifications about guard, valet, engine, power, card, zone and
 * alarm events, and maps a key to an alert flag and a sound name. GetAudioByNotificationKey checks
 * the keys in a fixed order and calls IsAlertNotification last, so every alert key shares the
 * single "alarm" sound. Both methods compare with string.Equals, which is ordinal and
 * case-sensitive.
 */
using System;
namespace TeltaVia.Services.UserInteraction
{
    public static class NotificationKeys
    {
        public const string GuardOn = "GUARD_ON";
        public const string GuardOff = "GUARD_OFF";
        public const string ActiveGuardOn = "ACTIVE_GUARD_ON";
        public const string ActiveGuardOff = "ACTIVE_GUARD_OFF";
        public const string ValetOn = "VALET_ON";
        public const string ValetOff = "VALET_OFF";
        public const string MainPowerOff = "MAIN_POWER_OFF";
        public const string CardOut = "CARD_OUT";
        public const string ZoneIn = "ZONE_IN";
        public const string ZoneOut = "ZONE_OUT";
        public const string Alarm = "ALARM";
        public const string AlarmIncline = "ALARM_INCLINE";
        public const string AlarmIgn = "ALARM_IGN";
        public const string AlarmMove = "ALARM_MOVE";
        public const string AlrmShock = "ALRM_SHOCK";
        public const string AlrmHeavyShock = "ALRM_HEAVY_SHOCK";
        public const string AlrmBrake = "ALRM_BRAKE";
        public const string AlrmPbrake = "ALRM_PBRAKE";
        public const string AlrmDoor = "ALRM_DOOR";
        public const string AlrmTrunk = "ALRM_TRUNK";
        public const string AlrmHood = "ALRM_HOOD";
        public const string AlrmVoltage = "ALRM_VOLTAGE";
        public const string PartialGuardOn = "PARTIAL_GUARD_ON";
        public const string CardOn = "CARD_ON";
        public const string EngineOn = "ENGINE_ON";
        /// <summary>
        /// When a sound is chosen, AUTO_ENGINE_ON is handled exactly like ENGINE_ON.
        /// </summary>
        public const string EngineOnAlias = "AUTO_ENGINE_ON";

        /// <summary>
        /// Returns true for the twelve ALARM and ALRM keys only. Guard, valet, engine, power, card
        /// and zone keys return false, as do null, empty and whitespace input.
        /// </summary>
        public static bool IsAlertNotification(string notificationKey)
        {
            if (string.IsNullOrWhiteSpace(notificationKey))
            {
                return false;
            }

            // Case and padding matter here: "alarm" or "ALARM " returns false.
            return notificationKey.Equals(Alarm) ||
                notificationKey.Equals(AlarmIncline) ||
                notificationKey.Equals(AlarmIgn) ||
                notificationKey.Equals(AlarmMove) ||
                notificationKey.Equals(AlrmShock) ||
                notificationKey.Equals(AlrmHeavyShock) ||
                notificationKey.Equals(AlrmBrake) ||
                notificationKey.Equals(AlrmPbrake) ||
                notificationKey.Equals(AlrmDoor) ||
                notificationKey.Equals(AlrmTrunk) ||
                notificationKey.Equals(AlrmHood) ||
                notificationKey.Equals(AlrmVoltage);
        }

        /// <summary>
        /// Returns a sound name: for example, "ACTIVE_GUARD_ON" gives "guard_on" and "ALRM_DOOR"
        /// gives "alarm". Keys with no sound, namely MAIN_POWER_OFF, CARD_OUT, CARD_ON, ZONE_IN,
        /// ZONE_OUT and PARTIAL_GUARD_ON, give null, as does blank input.
        /// </summary>
        public static string GetAudioByNotificationKey(string notificationKey)
        {
            if (string.IsNullOrWhiteSpace(notificationKey))
            {
                return null;
            }

            if (notificationKey.Equals(GuardOn) || notificationKey.Equals(ActiveGuardOn))
            {
                return "guard_on";
            }

            if (notificationKey.Equals(GuardOff) || notificationKey.Equals(ActiveGuardOff))
            {
                return "guard_off";
            }

            if (notificationKey.Equals(ValetOn))
            {
                return "valet_on";
            }

            if (notificationKey.Equals(ValetOff))
            {
                return "valet_off";
            }

            if (notificationKey.Equals(EngineOn) || notificationKey.Equals(EngineOnAlias))
            {
                return "engine_on";
            }

            if (IsAlertNotification(notificationKey))
            {
                return "alarm";
            }

            return null;
        }
    }
}
