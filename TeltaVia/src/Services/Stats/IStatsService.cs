/*
 * Loads a statistics summary, and parameter items for a given type string, over the range from to
 * to; each call is cancellable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.Stats;

namespace TeltaVia.Services.Stats
{
    public interface IStatsService
    {
        Task<StatsSummaryItemModel[]> GetSummary(CancellationToken ct, DateTime from, DateTime to);
        Task<StatsParameterItem[]> GetParameters(CancellationToken ct, string type, DateTime from, DateTime to);
    }
}
