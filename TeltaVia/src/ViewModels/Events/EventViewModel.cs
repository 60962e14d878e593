/*
 * Holds one event for display and converts between it and the Event model. Every setter stores its
 * value and raises a property-changed notification so bound views update. Changing Latitude or
 * Longitude also re-announces IsShowEventOnMap, which is computed from both. ToViewModel builds
 * the item from an Event plus an hour offset, and FromViewModel builds an Event back from the
 * stored fields.
 */
using System;
using System.Collections.Generic;
using TeltaVia.Models.Events;
using TeltaVia.Services.Commands;

namespace TeltaVia.ViewModels.Events
{
    public class EventViewModel : NotifyPropertyChanged
    {
        public EventViewModel()
        {
        }

        private string _id;
        public string Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        private string _icon;
        public string Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        private EventType _type;
        public EventType Type
        {
            get => _type;
            set
            {
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private DateTime _occurredAt;
        public DateTime OccurredAt
        {
            get => _occurredAt;
            set
            {
                _occurredAt = value;
                OnPropertyChanged(nameof(OccurredAt));
            }
        }

        /// <summary>
        /// OccurredAt shifted by the user's hour offset, set by ToViewModel; the events page sorts
        /// by this value, newest first.
        /// </summary>
        private DateTime _occurredAtWithOffset;
        public DateTime OccurredAtWithOffset
        {
            get => _occurredAtWithOffset;
            set
            {
                _occurredAtWithOffset = value;
                OnPropertyChanged(nameof(OccurredAtWithOffset));
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Filled only when the item is opened on the events page, and cleared when another item is
        /// opened.
        /// </summary>
        string _additionalInfo;
        public string AdditionalInfo
        {
            get => _additionalInfo;
            set
            {
                _additionalInfo = value;
                OnPropertyChanged(nameof(AdditionalInfo));
            }
        }
        
        double _latitude;

        public double Latitude { get => _latitude; set 
            { _latitude = value; 
                OnPropertyChanged(nameof(Latitude));
                // Raised here too because IsShowEventOnMap reads this value and has no setter of
                // its own.
                OnPropertyChanged(nameof(IsShowEventOnMap));
            } }

        double _longitude;
        /// <summary>
        /// A coordinate whose absolute value is at or below this counts as zero.
        /// </summary>
        double tolerance = 0.0001;

        public double Longitude
        {
            get => _longitude; set
            {
                _longitude = value;
                OnPropertyChanged(nameof(Longitude));
                OnPropertyChanged(nameof(IsShowEventOnMap));
            }
        }

        /// <summary>
        /// True only when both coordinates are farther than the tolerance from zero; for example
        /// latitude 0.00005 gives false with any longitude, while 52.1 and 4.3 give true.
        /// </summary>
        public bool IsShowEventOnMap
        {
            get
            {
                // if we don't have coordinates, tolerance is ok.
                return Math.Abs(Latitude) > tolerance && Math.Abs(Longitude) > tolerance;
            }
        }

        public Dictionary<string, string> SensorsData { get; set; }

        public string Provider { get; set; }
        
        /// <summary>
        /// Assigned by the events page after an item's additional info loads.
        /// </summary>
        public AsyncCommand<EventViewModel> ShowEventOnMapCommand { get; set; }
    }

    public static class EventViewModelExtensions
    {
        /// <summary>
        /// Copies the model's fields; hoursOffset shifts only OccurredAtWithOffset, e.g. 10:00 with
        /// offset 3 gives 13:00 and with -5 gives 05:00. SensorsData is the same dictionary
        /// instance as the model's.
        /// </summary>
        public static EventViewModel ToViewModel(this Event @event, long hoursOffset)
        {
            return new EventViewModel
            {
                Id = @event.Id,
                Icon = @event.Icon,
                Name = @event.Name,
                Type = @event.Type,
                OccurredAt = @event.OccurredAt,
                OccurredAtWithOffset = @event.OccurredAt.AddHours(hoursOffset),
                Latitude = @event.Latitude,
                Longitude = @event.Longitude,
                SensorsData = @event.SensorsData,
                Provider=@event.Provider
            };
        }

        /// <summary>
        /// The offset time, AdditionalInfo and UI flags are not carried over, so the Event gets the
        /// unshifted OccurredAt; the events page uses this to request additional info.
        /// </summary>
        public static Event FromViewModel(this EventViewModel @event)
        {
            return new Event
            {
                Id = @event.Id,
                Icon = @event.Icon,
                Name = @event.Name,
                Type = @event.Type,
                OccurredAt = @event.OccurredAt,
                Latitude = @event.Latitude,
                Longitude = @event.Longitude,
                SensorsData = @event.SensorsData,
                Provider=@event.Provider
            };
        }
    }
}
