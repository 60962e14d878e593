using System;
using System.Collections.Generic;

namespace TeltaVia.Models.Events
{
    /// <summary>
    /// One device event. Latitude and Longitude are 0 when the position is unknown; Provider,
    /// SensorsData and AdditionalInfo come with the event's details.
    /// </summary>
    public class Event
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public EventType Type { get; set; }
        public DateTime OccurredAt { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public Dictionary<string, string> SensorsData { get; set; }
        public string Provider { get; set; }
        public string AdditionalInfo { get; set; }
    }
}
