using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TeltaVia.Models.DeviceStates
{
    /// <summary>
    /// State of the device as shown on the State tab: built from the server's response, or filled
    /// from Bluetooth packets into MainStates, AlarmStates and AdditionalStates. Two states are
    /// equal when all their values are equal, so an unchanged poll can be told from a new one.
    /// </summary>
    public class DeviceState
    {
        public ParameterState[] ParameterStates { get; set; }
        public GuardState[] GuardState { get; set; }
        public Dictionary<string, bool?> MainState { get; set; }
        public bool IsAlert { get; set; }
        public bool IsCardInside { get; set; }
        public AbstractVehicle VehicleState { get; set; }
        public bool IsOnline { get; set; }
        public bool IsOnlineVisible { get; set; }
        public DateTime DeviceTime { get; set; }

        public DeviceMainStates MainStates { get; } = new DeviceMainStates();
        public DeviceAlarmStates AlarmStates { get; } = new DeviceAlarmStates();
        public DeviceAdditionalStates AdditionalStates { get; } = new DeviceAdditionalStates();

        public override bool Equals(object obj)
        {
            return obj is DeviceState other
                && (ReferenceEquals(this, other) || JsonConvert.SerializeObject(this) == JsonConvert.SerializeObject(other));
        }

        public override int GetHashCode()
        {
            return JsonConvert.SerializeObject(this).GetHashCode();
        }
    }
}
