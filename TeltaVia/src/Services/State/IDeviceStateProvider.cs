/*
 * Supplies device state, either for a device ID with a getFromCache flag or as the raw
 * GetDeviceStateMethod.Response read from cache. It also converts a read-only dictionary of
 * additional parameters into ParameterState entries. Finally, it merges a state obtained over BLE
 * into a DeviceState.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Models.DeviceStates;
using static TeltaVia.Api.Methods.GetDeviceStateMethod;

namespace TeltaVia.Services.State
{
    public interface IDeviceStateProvider
    {
        Task<DeviceState> GetDeviceStateAsync(string deviceId, CancellationToken ct, bool getFromCache);
        ParameterState[] GetParameterStates(IReadOnlyDictionary<string, Parameter> additionalStates);
        Task<GetDeviceStateMethod.Response> GetDeviceStateResponseFromCacheAsync(CancellationToken ct);
        DeviceState GetDeviceStateWithBleDeviceStateMerge(DeviceState bleDeviceState);
    }
}
