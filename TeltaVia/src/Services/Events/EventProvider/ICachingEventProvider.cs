/*
 * Extends IEventProvider with a way to invalidate cached events for one date.
 */
using System;

namespace TeltaVia.Services.Events.EventProvider
{
    public interface ICachingEventProvider : IEventProvider
    {
        void InvalidateAsync(DateTime date);
    }
}
