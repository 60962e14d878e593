/*
 * Plain data holder for one widget refresh, filled by DeviceStateService with guard states,
 * indicator texts, car part image names, online flags, device time and the alert flag.
 */
using System;
using System.Collections.Generic;
using GuardState = TeltaVia.Models.DeviceStates.GuardState;

namespace TeltaVia.Droid.Widget.Services.State
{
    public class DeviceState
    {
        public GuardState[] GuardState { get; set; }

        public Dictionary<string, string> Indicators { get; set; }

        public Dictionary<string, string> CarState { get; set; }

        public bool IsOnline { get; set; }

        public bool IsOnlineVisible { get; set; }

        public DateTime DeviceTime { get; set; }

        public bool IsCardInside { get; set; }

        public bool IsAlert { get; set; }
    }
}
