/*
 * Loads and saves settings and settings timers, and returns the autostart and Webasto time spans.
 * Each read of settings or timers takes a SettingsSyncType.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Shared.Setting;
using TeltaVia.Models.Settings;

namespace TeltaVia.Services.Settings
{
    /// <summary>
    /// Chooses how the ISettingsService getters combine cached and fetched data. CacheOnly is value
    /// 0, so default(SettingsSyncType) means CacheOnly.
    /// </summary>
    public enum SettingsSyncType
    {
        CacheOnly,
        PreferCache,
        Update
    }
    public interface ISettingsService
    {
        Task<SettingsData> GetSettingsAsync(SettingsSyncType settingsSyncType, CancellationToken ct);
        Task SaveSettingsAsync(SettingsItem[] settingsItems, CancellationToken ct);
        Task<SettingsTimer[]> GetSettingsTimersAsync(SettingsSyncType settingsSyncType, CancellationToken ct);
        Task SaveSettingsTimersAsync(SettingsTimer[] settingsTimers, CancellationToken ct);
        Task<TimeSpan> GetAutostartTimeSpan(CancellationToken ct);
        Task<TimeSpan> GetWebastoTimeSpan(CancellationToken ct);
    }
}
