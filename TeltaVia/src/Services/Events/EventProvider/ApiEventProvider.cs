/*
 * Loads the active device's events for one day from the API and maps each into an Event. Each
 * Event gets an icon name from a fixed id table and a type from its event group.
 * GetAdditionalInfoAsync enriches a single event on demand: it fetches details when they are
 * missing, then builds text from the sensor values and a geocoded address. Every API call requires
 * the active device to have a DeviceId. GetStartEngineEvent and GetStartWebastoEvent reuse
 * GetEventsAsync and return the first event with a given id. GetStartWebastoEvent chooses that id
 * from the App provider flags that ActiveDevice sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Api.Shared;
using TeltaVia.Exceptions;
using TeltaVia.Models.Device;
using TeltaVia.Models.Events;
using TeltaVia.Services.Device;
using TeltaVia.Services.Geo;
using Event = TeltaVia.Models.Events.Event;

namespace TeltaVia.Services.Events.EventProvider
{
    public class ApiEventProvider : IEventProvider
    {
        private readonly GetEventsMethod _getEventsMethod;
        private readonly GetEventMethod _getEventMethod;
        private readonly IActiveDevice _activeDevice;
        private readonly ICachingGeoProvider _сachingGeoProvider;
        /// <summary>
        /// Maps event id strings to icon resource names, and several ids share one icon. Ids not
        /// listed get "event_icon" from EventIdToIcon.
        /// </summary>
        private readonly Dictionary<string, string> _icons = new Dictionary<string, string>
        {
            { "1", "e_sos" }, { "2", "e_sos" }, { "3", "e_sos" },
            { "4", "e_inner_zone" }, { "6", "e_gsm_fail" }, { "10", "e_card_id" }, { "11", "e_tilt" },
            { "12", "e_inner_zone" }, { "13", "e_inner_zone" }, { "14", "e_light_shock" }, { "21", "e_heavy_shock" },
            { "22", "e_inner_zone" }, { "23", "e_inner_zone" }, { "16", "e_main_power_off" }, { "17", "e_card_id" },
            { "18", "e_main_power_off" }, { "19", "e_command" }, { "20", "e_alarm_input2" }, { "25", "e_card_out" },
            { "101", "e_motor_stop" }, { "102", "e_motor_start" }, { "103", "e_inner_zone" }, { "104", "e_motor_start" },
            { "105", "e_motor_stop" }, { "106", "e_ignition_on" }, { "107", "e_ignition_off" }, { "108", "e_motor_error" },
            { "201", "e_guard_on" }, { "202", "e_guard_off" }, { "203", "e_guard_on" }, { "204", "e_guard_off" },
            { "205", "event_icon" }, { "206", "event_icon" }, { "207", "e_card_id" }, { "208", "e_card_out" },
            { "301", "e_valet_on" }, { "302", "e_valet_off" }, { "303", "e_trace_start" }, { "304", "e_trace_stop" },
            {
                "501", "e_boot_open"
            },
            {
                "502", "e_boot_close"
            },
            {
                "503", "e_alarm_boot"
            },
            {
                "504", "e_hood_open"
            },
            {
                "505", "e_hood_close"
            },
            {
                "506", "e_alarm_input1"
            },
            {
                "507", "e_doors_open"
            },
            {
                "508", "e_doors_close"
            },
            {
                "509", "e_alarm_door"
            },
            {
                "511", "e_brake"
            },
            {
                "512", "e_brake"
            },
            {
                "513", "e_doors_open"
            },
            {
                "514", "e_doors_close"
            },
            {
                "515", "e_lockopen1"
            },
            {
                "516", "e_lockclose1"
            },
            {
                "609", "e_valet_on"
            },
            {
                "601", "e_gps_fail"
            },
            {
                "602", "e_gps_recover"
            },
            {
                "603", "e_gsm_fail"
            },
            {
                "604", "e_gsm_recover"
            },
            {
                "605", "e_gprs_off"
            },
            {
                "606", "e_gprs_on"
            },
            {
                "607", "e_settings"
            },
            {
                "701", "event_icon"
            },
            {
                "702", "event_icon"
            },
            {
                "703", "event_icon"
            },
            {
                "704", "event_icon"
            },
            {
                "705", "e_tilt"
            },
            {
                "706", "event_icon"
            },
            {
                "710", "e_zone_in"
            },
            {
                "711", "e_zone_out"
            },
            {
                "707", "event_icon"
            },
            {
                "708", "event_icon"
            },
            {
                "709", "e_user_sms"
            },
            {
                "712", "e_voice"
            },
            {
                "713", "e_command"
            },
            {
                "714", "event_icon"
            }
        };

        public ApiEventProvider(GetEventsMethod getEventsMethod, GetEventMethod getEventMethod,
            IActiveDevice currentVehicle, ICachingGeoProvider сachingGeoProvider)
        {
            _getEventsMethod = getEventsMethod;
            _getEventMethod = getEventMethod;
            _activeDevice = currentVehicle;
            _сachingGeoProvider = сachingGeoProvider;
        }

        /// <summary>
        /// The time of day in occurredAt is ignored. For 14:30 on some day, the request spans
        /// midnight of that day to midnight of the next. Events without a coordinate get 0,0, which
        /// GetAdditionalInfoAsync treats as having no position.
        /// </summary>
        public async Task<Event[]> GetEventsAsync(DateTime occurredAt, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(_activeDevice.DeviceId))
            {
                throw new NoSelectedVehicleException();
            }

            var response = await _getEventsMethod.ExecuteAsync(new GetEventsMethod.Request
            {
                From = occurredAt.Date,
                To = occurredAt.Date.AddDays(1),
                DeviceId = _activeDevice.DeviceId
            }, ct);

            // ToDictionary throws if a response holds two sensors with the same name.
            return response.Select(e => new Event
            {
                Id = e.Id,
                Name = e.Provider?.Message,
                Icon = EventIdToIcon(e.Id),
                OccurredAt = e.DeviceTime,
                SensorsData = e.SensorsData?.ToDictionary(s => s.Name, s => s.Value),
                Provider = e.Provider?.ProviderName,
                Latitude = e.Coordinate?.Latitude ?? 0,
                Longitude = e.Coordinate?.Longitude ?? 0,
                Type = EventGroupToType(e.Group)
            }).ToArray();
        }

        /// <summary>
        /// Fills in and returns the same Event instance it is given.
        /// </summary>
        public async Task<Event> GetAdditionalInfoAsync(Event @event, CancellationToken ct)
        {
            if (@event == null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            if (string.IsNullOrEmpty(_activeDevice.DeviceId))
            {
                throw new NoSelectedVehicleException();
            }

            // A null Provider means details were never loaded. If the response also lacks a
            // provider, Provider stays null and a later call fetches again.
            if (@event.Provider == null)
            {
                var response = await _getEventMethod.ExecuteAsync(new GetEventMethod.Request
                    { EventId = @event.Id, Timestamp = @event.OccurredAt, DeviceId = _activeDevice.DeviceId }, ct);

                // Coordinates from GetEventsAsync are kept when the detail response has none.
                if (response.Coordinate != null)
                {
                    @event.Latitude = response.Coordinate.Latitude;
                    @event.Longitude = response.Coordinate.Longitude;
                }

                @event.Provider = response.Provider?.ProviderName;
                @event.SensorsData = response.SensorsData?.ToDictionary(s => s.Name, s => s.Value);
            }

            var infoBuilder = new StringBuilder();

            // Writes one "Name: Value" line per sensor, followed by a blank line before the
            // address. This is skipped when there are no sensors.
            if (@event.SensorsData != null)
            {
                var sensorsDataString = string.Join(Environment.NewLine,
                    @event.SensorsData.Select(s => s.Key + ": " + s.Value));

                if (!string.IsNullOrEmpty(sensorsDataString))
                {
                    infoBuilder.AppendLine(sensorsDataString);
                    infoBuilder.AppendLine();
                }
            }

            var latitude = @event.Latitude;
            var longitude = @event.Longitude;

            // Both coordinates within 0.00001 of zero are treated as no position. For example, 0,0
            // returns only the sensor text and skips geocoding.
            if (Math.Abs(latitude) < 0.00001 && Math.Abs(longitude) < 0.00001)
            {
                @event.AdditionalInfo = infoBuilder.ToString().TrimEnd();
                return @event;
            }

            // The address is appended after the sensor block, and TrimEnd removes the final line
            // break.
            var addressString = await _сachingGeoProvider.GetPositionAddressCached(latitude, longitude, false);
            infoBuilder.AppendLine(addressString);

            @event.AdditionalInfo = infoBuilder.ToString().TrimEnd();
            return @event;
        }

        /// <summary>
        /// Returns the first event of that day with id "102", or null if there is none.
        /// </summary>
        public async Task<Event> GetStartEngineEvent(DateTime occurredDate, CancellationToken ct)
        {
            var startEngineEvent = (await GetEventsAsync(occurredDate, ct))?.FirstOrDefault(@event => @event.Id == "102");

            return startEngineEvent;
        }

        public async Task<Event> GetStartWebastoEvent(DateTime occurredDate, CancellationToken ct)
        {
            var events = (await GetEventsAsync(occurredDate, ct));
            Event webastoStartEvent;

            // Pandora and Starline devices look for id "104", and every other provider looks for
            // "713".
            if (App.IsProviderPandora || App.IsProviderStarline)
            {
                webastoStartEvent = events?.FirstOrDefault(@event => @event.Id == "104");
            }
            else
            {
                webastoStartEvent = events?.FirstOrDefault(@event => @event.Id == "713");
            }

            return webastoStartEvent;
        }

        /// <summary>
        /// A null group and any group not listed both map to EventType.None.
        /// </summary>
        private EventType EventGroupToType(EventGroup? eventGroup)
        {
            if (eventGroup == null)
            {
                return EventType.None;
            }

            switch (eventGroup)
            {
                case EventGroup.Command:
                    return EventType.Alarm;
                case EventGroup.System:
                    return EventType.Contacts;
                case EventGroup.Signalization:
                    return EventType.Status;
                case EventGroup.Configuration:
                    return EventType.System;
                case EventGroup.SensorState:
                    return EventType.Action;
            }

            return EventType.None;
        }

        private string EventIdToIcon(string eventId)
        {
            // Both the empty-id check and the table miss return the default icon.
            if (!string.IsNullOrEmpty(eventId) && _icons.ContainsKey(eventId))
            {
                return _icons[eventId];
            }

            return "event_icon";
        }
    }
}
