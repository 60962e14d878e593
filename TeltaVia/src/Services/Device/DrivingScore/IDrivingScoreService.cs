/*
 * Declares the asynchronous driving-score lookups. One returns a single result for the current
 * day. The other returns a history between two dates, grouped by a string the caller supplies.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.DrivingScore;

namespace TeltaVia.Services.Device.DrivingScore
{
    public interface IDrivingScoreService
    {
        Task<DrivingScoreForDay> GetDrivingScoreForTheDay(CancellationToken ct);
        Task<DrivingScoreHistoryForPeriod> GetDrivingScoreHistory(DateTime from, DateTime to, string grouping, CancellationToken ct);
    }
}
