/*
 * Geo contract covering device positions, daily tracks, address lookup by coordinates and geozone
 * editing. GetTracksCached takes an explicit getFromCache flag. GetPositionAddressCached defaults
 * to the short address form and, unlike the other members, takes no CancellationToken.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.Geo;

namespace TeltaVia.Services.Geo
{
    public interface ICachingGeoProvider
    {
        Task<DevicePosition> GetDevicePosition(string deviceId, CancellationToken ct);
        Task<DevicePosition> GetCurrentDevicePosition(CancellationToken ct);
        Task<Track[]> GetTracksCached(DateTime date, CancellationToken ct, bool getFromCache);
        Task<string> GetPositionAddressCached(double latitude, double longitude, bool isShortForm = true);
        Task<Geozone[]> GetGeozones(CancellationToken ct);
        Task UpdateGeozone(Geozone geozone, CancellationToken ct);
        Task CreateGeozone(Geozone geozone, CancellationToken ct);
        Task DeleteGeozone(string geozoneId, string providerAccountId, CancellationToken ct);
    }
}
