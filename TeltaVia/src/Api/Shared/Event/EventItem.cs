using System;
using System.Collections.Generic;
using TeltaVia.Api.Shared.CustomProperty;

namespace TeltaVia.Api.Shared.Event
{
    /// <summary>
    /// A device event. Id is the event code; the list answer leaves out ProviderName and the sensor
    /// data, which the single-event answer has.
    /// </summary>
    public class EventItem
    {
        public string Id { get; set; }

        public DateTime DeviceTime { get; set; }

        public EventGroup? Group { get; set; }

        public EventProviderInfo Provider { get; set; }

        public EventCoordinate Coordinate { get; set; }

        public List<CustomPropertyItem> SensorsData { get; set; }
    }
}
