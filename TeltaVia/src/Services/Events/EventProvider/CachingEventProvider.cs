/*
 * Wraps another event provider with a per-day cache: a day's event list is read from the barrel
 * while a fresh entry exists, otherwise fetched from the wrapped provider and stored, and all
 * other calls pass straight through.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MonkeyCache;
using Newtonsoft.Json;
using TeltaVia.Extensions;
using TeltaVia.Models.Events;

namespace TeltaVia.Services.Events.EventProvider
{
    public class CachingEventProvider : ICachingEventProvider, IEventProvider
    {
        private const string DayFormat = "dd.MM.yyyy";
        private readonly IBarrel _cache;
        private readonly IEventProvider _eventProvider;

        public CachingEventProvider(IBarrel cache, IEventProvider eventProvider)
        {
            _cache = cache;
            _eventProvider = eventProvider;
        }

        /// <summary>
        /// Any two times on the same calendar day map to one entry, e.g. month 3 day 5 gives
        /// "Events_05.03." followed by the four-digit year.
        /// </summary>
        private string GetKey(DateTime date)
        {
            return $"{nameof(Event)}s_" + date.Date.ToString(DayFormat);
        }

        [Obsolete("Обновление кэша должно быть централизованным")]
        public void InvalidateAsync(DateTime date)
        {
            var key = GetKey(date);

            // Removes only that day's entry, so the next GetEventsAsync for it goes to the wrapped
            // provider.
            _cache.Empty(key);
        }

        public async Task<Event[]> GetEventsAsync(DateTime date, CancellationToken ct)
        {
            var key = GetKey(date.Date);
            // An entry that exists but has expired is treated as a miss and replaced below.
            if (_cache.Exists(key) && !_cache.IsExpired(key))
            {
                var events = _cache.Get<Event[]>(key);
                
                return events;
            }

            // The full date is passed on unchanged; only the key is reduced to the day.
            var newEvents = await _eventProvider.GetEventsAsync(date, ct);
            _cache.Add(key, newEvents);

            return newEvents;
        }

        public Task<Event> GetAdditionalInfoAsync(Event @event, CancellationToken ct)
        {
            return _eventProvider.GetAdditionalInfoAsync(@event, ct);
        }

        public Task<Event> GetStartEngineEvent(DateTime occurredDate, CancellationToken ct)
        {
            return _eventProvider.GetStartEngineEvent(occurredDate, ct);
        }

        public Task<Event> GetStartWebastoEvent(DateTime occurredDate, CancellationToken ct)
        {
            return _eventProvider.GetStartWebastoEvent(occurredDate, ct);
        }
    }
}
