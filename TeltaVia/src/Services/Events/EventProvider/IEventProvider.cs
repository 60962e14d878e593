/*
 * Fetches events by the date they occurred and loads additional information for a single event. It
 * also finds the engine-start and Webasto-start events for a given date. Every call is
 * asynchronous and cancellable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Api.Shared.CustomProperty;
using TeltaVia.Api.Shared.Event;
using TeltaVia.Models.Events;

namespace TeltaVia.Services.Events.EventProvider
{
    public interface IEventProvider
    {
        Task<Event[]> GetEventsAsync(DateTime occurredDate, CancellationToken ct);
        Task<Event> GetAdditionalInfoAsync(Event @event, CancellationToken ct);
        Task<Event> GetStartEngineEvent(DateTime occurredDate, CancellationToken ct);
        Task<Event> GetStartWebastoEvent(DateTime occurredDate, CancellationToken ct);
    }
}
