/*
 * Reads and saves push-notification settings for a user and device, optionally narrowed to one
 * observable object or object group. Reads default getFromCache to false. Saving reports its
 * outcome as a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.Settings;

namespace TeltaVia.Services.Settings
{
    public interface ICachingPushSettingsProvider
    {
        Task<PushSettingsItem[]> GetPushSettings(string userId, string deviceId, CancellationToken ct, bool getFromCache = false, string observableObjectId = null, string observableObjectGroupId = null);
        Task<bool> SavePushSettings(string userId, string deviceId, PushSettingsItem[] pushSettings, CancellationToken ct, string observableObjectId = null, string observableObjectGroupId = null);
    }
}
