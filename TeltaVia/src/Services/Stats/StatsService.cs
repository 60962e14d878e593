/*
 * Fetches statistics for the device that is active when each call runs, and turns the API records
 * into app models. Each public method reads the device id from the shared active-device service
 * and builds a request with the given time range. It then awaits the injected API method, sorts
 * the results newest first and maps them one by one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Api.Shared.Stats;
using TeltaVia.Models.Stats;
using TeltaVia.Services.Device;

namespace TeltaVia.Services.Stats
{
    public class StatsService : IStatsService
    {
        private readonly GetStatsSummaryMethod _getStatsSummaryMethod;
        private readonly GetStatsParameterMethod _getStatsParameterMethod;
        private readonly IActiveDevice _activeDevice;

        public StatsService(GetStatsSummaryMethod getStatsSummaryMethod, GetStatsParameterMethod getStatsParameterMethod, IActiveDevice activeDevice)
        {
            _getStatsSummaryMethod = getStatsSummaryMethod;
            _getStatsParameterMethod = getStatsParameterMethod;
            _activeDevice = activeDevice;
        }
        
        /// <summary>
        /// The device id is read on every call, so switching the active device between calls
        /// changes whose data is requested. Items are ordered by their start time, newest first. An
        /// empty response gives an empty array.
        /// </summary>
        public async Task<StatsSummaryItemModel[]> GetSummary(CancellationToken ct, DateTime from, DateTime to)
        {
            var deviceId = _activeDevice.DeviceId;

            var request = new GetStatsSummaryMethod.Request()
            {
                DeviceId = deviceId,
                From = from,
                To = to
            };

            var res = await _getStatsSummaryMethod.ExecuteAsync(request, ct);
            return res.OrderByDescending(x => x.From).Select(ToStatsSummaryItemModel).ToArray();
        }

        /// <summary>
        /// Copies the fields one by one, so a field added to the API item reaches the model only if
        /// it is added here too.
        /// </summary>
        private StatsSummaryItemModel ToStatsSummaryItemModel(StatsSummaryItem statsItem)
        {
            return  new StatsSummaryItemModel() {
                From = statsItem.From,
                To = statsItem.To,
                Distance = statsItem.Distance,
                TravelTime = statsItem.TravelTime,
                Speed = statsItem.Speed,
                EngineTime = statsItem.EngineTime,
                AverageSpeed = statsItem.AverageSpeed,
                MaxSpeed = statsItem.MaxSpeed
            };
        }
        
        /// <summary>
        /// Follows the same flow as GetSummary, but for one parameter series chosen by type, sorted
        /// by Time so the latest reading comes first.
        /// </summary>
        public async Task<Models.Stats.StatsParameterItem[]> GetParameters(CancellationToken ct, string type, DateTime from, DateTime to)
        {
            var deviceId = _activeDevice.DeviceId;

            var request = new GetStatsParameterMethod.Request()
            {
                DeviceId = deviceId,
                Type = type, 
                From = from,
                To = to
            };

            var res = await _getStatsParameterMethod.ExecuteAsync(request, ct);
            return res.OrderByDescending(x => x.Time).Select(StatsParameterItemMapping).ToArray();
        }

        /// <summary>
        /// The API and the model both define a type named StatsParameterItem, so the namespaces are
        /// written out to pick the right type on each side.
        /// </summary>
        private Models.Stats.StatsParameterItem StatsParameterItemMapping(Api.Shared.Stats.StatsParameterItem statsParameterItem)
        {
            return new Models.Stats.StatsParameterItem()
            {
                Time = statsParameterItem.Time,
                Value = statsParameterItem.Value
            };
        }
    }
}
