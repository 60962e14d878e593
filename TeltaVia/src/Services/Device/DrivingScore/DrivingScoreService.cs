/*
 * Fetches the selected device's driving score for the day and its score history over a date range
 * through two API method classes, then copies the responses into app models. Both calls first take
 * the device id from IActiveDevice through GetDeviceId. That check throws
 * NoSelectedVehicleException when no device is selected, so no request is sent without one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Exceptions;
using TeltaVia.Models.DrivingScore;

namespace TeltaVia.Services.Device.DrivingScore
{
    /// <summary>
    /// The active device's driving score from the server.
    /// </summary>
    public class DrivingScoreService : IDrivingScoreService
    {
        private readonly IActiveDevice _activeDevice;
        private readonly GetDrivingScoreMethod _getDrivingScoreMethod;
        private readonly GetDrivingScoreHistoryMethod _getDrivingScoreHistoryMethod;

        public DrivingScoreService(IActiveDevice activeDevice,
            GetDrivingScoreMethod getDrivingScoreMethod,
            GetDrivingScoreHistoryMethod getDrivingScoreHistoryMethod)
        {
            _activeDevice = activeDevice;
            _getDrivingScoreMethod = getDrivingScoreMethod;
            _getDrivingScoreHistoryMethod = getDrivingScoreHistoryMethod;
        }

        /// <summary>
        /// Copies each score component of the response into a DrivingScoreForDay, including the
        /// Position and UserCount values sent by the server.
        /// </summary>
        public async Task<DrivingScoreForDay> GetDrivingScoreForTheDay(CancellationToken ct)
        {
            var response = await _getDrivingScoreMethod.ExecuteAsync(new GetDrivingScoreMethod.Request
            {
                DeviceId = GetDeviceId()
            }, ct).ConfigureAwait(false);

            return new DrivingScoreForDay
            {
                Score = response.Score,
                Speed = response.Speed,
                Accelerations = response.Accelerations,
                Brakes = response.Brakes,
                Turns = response.Turns,
                Position = response.Position,
                UserCount = response.UserCount
            };
        }

        /// <summary>
        /// grouping is "day" or "month": one item per day or per month of the range.
        /// </summary>
        public async Task<DrivingScoreHistoryForPeriod> GetDrivingScoreHistory(DateTime from, DateTime to, string grouping, CancellationToken ct)
        {
            var response = await _getDrivingScoreHistoryMethod.ExecuteAsync(new GetDrivingScoreHistoryMethod.Request
            {
                DeviceId = GetDeviceId(),
                From = from,
                To = to,
                Grouping = grouping
            }, ct).ConfigureAwait(false);

            // A null response or null Items gives an empty list, so callers always get a non-null
            // Items collection, which may be empty.
            return new DrivingScoreHistoryForPeriod
            {
                Items = response?.Items?
                    .Select(item => new DrivingScoreHistoryItem { Score = item.Score, TimeStamp = item.TimeStamp })
                    .ToList() ?? new System.Collections.Generic.List<DrivingScoreHistoryItem>()
            };
        }

        private string GetDeviceId()
        {
            // An empty id counts the same as a null one: no vehicle selected. Because the throw
            // happens inside the async methods, it surfaces through the returned task rather than
            // at the call.
            if (string.IsNullOrEmpty(_activeDevice.DeviceId))
            {
                throw new NoSelectedVehicleException();
            }

            return _activeDevice.DeviceId;
        }
    }
}
