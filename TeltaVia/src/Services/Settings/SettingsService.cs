/*
 * Loads and saves the active device's settings, settings template and timers, combining server
 * calls with the injected IBarrel cache. Reads go through GetSettingsDataAsync or
 * GetSettingsTimersDataAsync, which pick the server or the cache from the sync type and from each
 * key's expiry; every successful server read writes its result back to the cache. Saves send to
 * the server first and update the cache only after the call returns. Every result is converted
 * between the API models and the app models by the static mapping methods at the end. The two
 * duration helpers look up fixed setting codes, chosen by whichever provider flag is set, in the
 * settings read through the same loader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MonkeyCache;
using TeltaVia.Api.Methods;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Helpers;
using TeltaVia.Models.Settings;
using TeltaVia.Services.Device;

namespace TeltaVia.Services.Settings
{
    /// <summary>
    /// Holds no mutable state of its own; everything kept between calls lives in the cache under
    /// three constant keys, one each for the items, the template and the timers.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Holds the items list, the template and the timers list; expiry is checked separately
        /// through IsExpired, and reads never check it themselves.
        /// </summary>
        private readonly IBarrel _cache;
        /// <summary>
        /// Read on every call rather than captured in the constructor, so once the active device
        /// changes, all later requests and save checks use the new DeviceId.
        /// </summary>
        private readonly IActiveDevice _activeDevice;
        /// <summary>
        /// Each of these four method objects wraps one server call; exceptions they raise are
        /// caught by the loaders below or passed on by the save methods.
        /// </summary>
        private readonly GetSettingsMethod _getSettingsMethod;
        private readonly PutSettingsMethod _putSettingsMethod;
        private readonly GetSettingsTimerMethod _getSettingsTimerMethod;
        private readonly SendSettingsTimerMethod _sendSettingsTimerMethod;

        /// <summary>
        /// Stores the dependencies without null checks, so a missing one only shows up on first
        /// use.
        /// </summary>
        public SettingsService(
            IBarrel cache,
            IActiveDevice activeDevice,
            GetSettingsMethod getSettingsMethod,
            PutSettingsMethod putSettingsMethod,
            GetSettingsTimerMethod getSettingsTimerMethod,
            SendSettingsTimerMethod sendSettingsTimerMethod)
        {
            _cache = cache;
            _activeDevice = activeDevice;
            _getSettingsMethod = getSettingsMethod;
            _putSettingsMethod = putSettingsMethod;
            _getSettingsTimerMethod = getSettingsTimerMethod;
            _sendSettingsTimerMethod = sendSettingsTimerMethod;
        }

        /// <summary>
        /// Never throws for a failed load, except for an unknown sync type; the result can carry
        /// Success false together with cached items and template, so callers should check Success
        /// and Exception as well as the data.
        /// </summary>
        public async Task<SettingsData> GetSettingsAsync(SettingsSyncType settingsSyncType, CancellationToken ct)
        {
            var settingsData = await GetSettingsDataAsync(settingsSyncType, ct)
                .ConfigureAwait(false);

            // Only null when the private loader returns no tuple; the loader normally reports
            // failure through the tuple, so this guards the nullable type.
            if (settingsData == null)
            {
                return null;
            }

            // The cache date and the expired flag are computed after the load, so they reflect any
            // cache write the load has just made. A null items list stays null through the
            // null-conditional, and null entries map to null entries.
            return new SettingsData
            {
                SettingsTemplate = SettingsTemplateMapping(settingsData.Value.settingsTemplate),
                SettingsItems = settingsData.Value.settingsItems?
                    .Select(SettingsItemMapping)
                    .ToList(),
                Success = settingsData.Value.success,
                Exception = settingsData.Value.exception,
                SettingsItemsCacheDateTime = GetSettingsItemsCacheDateTime(),
                IsSettingsItemsCacheExpired = IsExpired(SettingsItemsCacheKey)
            };
        }

        /// <summary>
        /// Errors from the server call propagate, and in that case the cache is left untouched
        /// because the merge step is never reached.
        /// </summary>
        public async Task SaveSettingsAsync(SettingsItem[] settingsItems, CancellationToken ct)
        {
            // An empty batch is skipped without a call; the vehicle check below is therefore only
            // reached when there is something to save.
            if (settingsItems == null || settingsItems.Length == 0)
            {
                return;
            }

            // Needed before the request is built because the DeviceId is sent as the target of the
            // save.
            if (string.IsNullOrEmpty(_activeDevice.DeviceId))
            {
                throw new NoSelectedVehicleException();
            }

            // Saved values are merged into the cached items after the save, so the next PreferCache
            // read returns them.
            await _putSettingsMethod.ExecuteAsync(new PutSettingsMethod.Request
            {
                DeviceId = _activeDevice.DeviceId,
                Settings = settingsItems.Select(SettingsItemReverseMapping).ToList()
            }, ct);

            // When nothing is cached, the saved items are not written to the cache; the next read
            // fills it from the server or returns what is there.
            var cachedItems = GetSettingsItemsFromCache();
            if (cachedItems != null)
            {
                // Null entries are skipped here, although they were included in the request sent
                // above.
                foreach (var item in settingsItems.Where(i => i != null))
                {
                    // Items are matched by Code with ordinal string equality; only the first
                    // cached entry with that code is updated, so any later duplicates keep their
                    // old value.
                    var cachedItem = cachedItems.FirstOrDefault(c => c != null && c.Code == item.Code);
                    if (cachedItem != null)
                    {
                        // The change is made to the list just read from the cache and becomes
                        // visible to later reads only through the write back at the end of the
                        // loop.
                        cachedItem.Value = item.Value;
                    }
                    else
                    {
                        // A code not yet in the cache is appended in API form, so a partial save
                        // can grow the cached list.
                        cachedItems.Add(SettingsItemReverseMapping(item));
                    }
                }

                // Writing again also restarts the one-day expiry, so a save keeps PreferCache
                // reads on the cache for another day.
                SaveSettingsItemsToCache(cachedItems);
            }
        }

        /// <summary>
        /// Returns null whenever the loader does; null timers in the list map to null entries in
        /// the array.
        /// </summary>
        public async Task<SettingsTimer[]> GetSettingsTimersAsync(SettingsSyncType settingsSyncType, CancellationToken ct)
        {
            var settingsTimersData = await GetSettingsTimersDataAsync(settingsSyncType, ct)
                .ConfigureAwait(false);

            return settingsTimersData?
                .Select(SettingsTimerMapping)
                .ToArray();
        }

        public async Task SaveSettingsTimersAsync(SettingsTimer[] settingsTimers, CancellationToken ct)
        {
            // An empty array is still sent, unlike settings, so the server receives an empty timer
            // list.
            if (settingsTimers == null)
            {
                return;
            }

            // Checked only after the null test, so a null array returns quietly even when no
            // vehicle is selected.
            if (string.IsNullOrEmpty(_activeDevice.DeviceId))
            {
                throw new NoSelectedVehicleException();
            }

            // Converted once so the exact list that is sent is also the one cached afterwards.
            var settingsTimersList = settingsTimers
                .Select(SettingsTimerReverseMapping)
                .ToList();

            await _sendSettingsTimerMethod.ExecuteAsync(new SendSettingsTimerMethod.Request
            {
                DeviceId = _activeDevice.DeviceId,
                Timers = settingsTimersList
            }, ct);

            // Cached only after the send completes; if the send throws, the cache keeps the
            // previous timers.
            SaveSettingsTimersToCache(settingsTimersList);
        }

        /// <summary>
        /// Reads with PreferCache, so this may trigger a server request when the items cache has
        /// expired. Returns zero whenever the setting, its value or the provider is not recognised.
        /// </summary>
        public async Task<TimeSpan> GetAutostartTimeSpan(CancellationToken ct)
        {
            // GetSettingsAsync keeps cached items even when a refresh fails, and Success is not
            // checked here, so stale cached values still produce a duration.
            var settingsItems = (await GetSettingsAsync(SettingsSyncType.PreferCache, ct)
                    .ConfigureAwait(false))
                ?.SettingsItems;

            if (settingsItems == null)
            {
                return TimeSpan.Zero;
            }

            // The provider flags are tested in a fixed order and the first one that is set decides
            // which codes are read; autostart and heater use different orders.
            if (App.IsProviderStarline)
            {
                // FirstOrDefault takes whichever of the two codes appears first in the list, so if
                // both are present the list order decides which unit rule applies.
                var setting = settingsItems
                    .FirstOrDefault(setting => setting.Code == "extended:eng_start_eng_run_time_minutes" ||
                                               setting.Code == "remote_start:warm_up");

                if (setting == null)
                {
                    return TimeSpan.Zero;
                }

                // Declared once because both cases below share this out variable.
                var valueNum = 0;
                switch (setting.Code)
                {
                    case "extended:eng_start_eng_run_time_minutes":
                        // Read as plain minutes, e.g. "15" gives 15 minutes; text that
                        // int.TryParse rejects gives zero.
                        return int.TryParse(setting.Value, out valueNum) ? TimeSpan.FromMinutes(valueNum) : TimeSpan.Zero;
                    case "remote_start:warm_up":
                        // This code holds a count of ten-minute steps; e.g. a value of 3 gives 30
                        // minutes.
                        return int.TryParse(setting.Value, out valueNum) ? TimeSpan.FromMinutes(valueNum * 10) : TimeSpan.Zero;
                }

                // Needed so every path returns a value; the filter above only lets through the two
                // codes handled by the switch.
                return TimeSpan.Zero;
            }

            if (App.IsProviderPandora)
            {
                var setting = settingsItems
                    .FirstOrDefault(setting => setting.Code == "engine_stop_time_value");

                if (setting == null)
                {
                    return TimeSpan.Zero;
                }

                // The value is read as whole minutes, e.g. "45" gives 45 minutes.
                return int.TryParse(setting.Value, out var value) ? TimeSpan.FromMinutes(value) : TimeSpan.Zero;
            }

            if (App.IsProviderMagicSystems)
            {
                // bool.TryParse accepts only "true" or "false", in any letter case, so a value
                // such as "1" or "0" gives zero.
                var setting = settingsItems
                    .FirstOrDefault(setting => setting.Code == "az_time");

                if (setting == null)
                {
                    return TimeSpan.Zero;
                }

                // The flag only selects between two fixed durations: true gives 20 minutes, false
                // gives 10.
                return bool.TryParse(setting.Value, out var value) ? value ? TimeSpan.FromMinutes(20) : TimeSpan.FromMinutes(10) : TimeSpan.Zero;
            }

            // Reached when none of the three provider flags is set.
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Same lookup pattern as the autostart helper, for the heater duration; every code here is
        /// read as whole minutes, with zero for a missing setting or an unparsable value.
        /// </summary>
        public async Task<TimeSpan> GetWebastoTimeSpan(CancellationToken ct)
        {
            var settingsItems = (await GetSettingsAsync(SettingsSyncType.PreferCache, ct)
                    .ConfigureAwait(false))
                ?.SettingsItems;

            if (settingsItems == null)
            {
                return TimeSpan.Zero;
            }

            if (App.IsProviderMagicSystems)
            {
                var setting = settingsItems
                    .FirstOrDefault(setting => setting.Code == "heater_time");

                if (setting == null)
                {
                    return TimeSpan.Zero;
                }

                // E.g. "30" gives 30 minutes.
                return int.TryParse(setting.Value, out var value) ? TimeSpan.FromMinutes(value) : TimeSpan.Zero;
            }

            if (App.IsProviderStarline)
            {
                // As with autostart, the first match of either code wins; both are read as plain
                // minutes.
                var setting = settingsItems
                    .FirstOrDefault(setting => setting.Code == "extended:eng_heat_active_tout_minutes" ||
                                               setting.Code == "webasto:webasto");

                if (setting == null)
                {
                    return TimeSpan.Zero;
                }

                return int.TryParse(setting.Value, out var value) ? TimeSpan.FromMinutes(value) : TimeSpan.Zero;
            }

            if (App.IsProviderPandora)
            {
                var setting = settingsItems
                    .FirstOrDefault(setting => setting.Code == "engine_heating_time_value");

                if (setting == null)
                {
                    return TimeSpan.Zero;
                }

                return int.TryParse(setting.Value, out var value) ? TimeSpan.FromMinutes(value) : TimeSpan.Zero;
            }

            // Reached when none of the checked provider flags is set.
            return TimeSpan.Zero;
        }

        #region Private

        /// <summary>
        /// Failures come back as a tuple with success false and the exception, not as a throw; the
        /// only throw is for an unknown sync type. Because the catch blocks take any Exception, a
        /// cancelled token also ends up as a failure tuple.
        /// </summary>
        private async Task<(Api.Shared.Settings.SettingsTemplate settingsTemplate, List<Api.Shared.Settings.SettingsItem> settingsItems, bool success, Exception exception)?> GetSettingsDataAsync(SettingsSyncType settingsSyncType, CancellationToken ct)
        {
            // With no template cached the sync type is ignored: every mode goes to the server, and
            // offline it fails instead of answering from the items cache.
            if (IsExpired(SettingsTemplateKey))
            {
                // Connectivity is only checked on this path; the other paths attempt the call and
                // rely on the catch blocks.
                if (!ConnectivityHelper.HasInternetConnection())
                {
                    // The template is required to render settings, so offline with no template
                    // this returns failure rather than items alone.
                    return (null, null, false, new Exception("Нет связи при получении настроек, кэш пустой"));
                }

                try
                {
                    // default for long? is null, so no TemplateLastUpdated stamp is sent and the
                    // full template is requested.
                    return await GetSettingsFromAggregatorAsync(default, ct).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    return (null, null, false, ex);
                }
            }

            switch (settingsSyncType)
            {
                // Goes to the server whether or not the items cache has expired.
                case SettingsSyncType.Update:
                    try
                    {
                        return await GetSettingsFromAggregatorAsync(default, ct).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // On a failed refresh the cached values are still returned, but with
                        // success false and the exception, so callers can show stale data and
                        // report the error.
                        var settingsItems = GetSettingsItemsFromCache();

                        var settingsTemplate = GetSettingsTemplateFromCache();

                        return (settingsTemplate, settingsItems, false, ex);
                    }
                // Goes to the server only when the items key has expired; otherwise the answer
                // comes from the cache without a request.
                case SettingsSyncType.PreferCache:
                    var settingsTemplateCache = GetSettingsTemplateFromCache();

                    if (IsExpired(SettingsItemsCacheKey))
                    {
                        try
                        {
                            // Sends the cached template's Updated stamp so the server can omit the
                            // template when unchanged; the template-expired check above has
                            // already ensured a cached template exists here.
                            return await GetSettingsFromAggregatorAsync(settingsTemplateCache.Updated, ct).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            var settingsItems = GetSettingsItemsFromCache();

                            var settingsTemplate = GetSettingsTemplateFromCache();

                            return (settingsTemplate, settingsItems, false, ex);
                        }
                    }

                    // Fresh cached items are returned with success true, and no request is made.
                    var settingsItemsCache = GetSettingsItemsFromCache();

                    return (settingsTemplateCache, settingsItemsCache, true, null);
                // Never contacts the server; success is reported true even when one or both cached
                // values are null.
                case SettingsSyncType.CacheOnly:
                    var cachedSettingsTemplate = GetSettingsTemplateFromCache();

                    var cachedSettingsItems = GetSettingsItemsFromCache();

                    return (cachedSettingsTemplate, cachedSettingsItems, true, null);
                default:
                    throw new ArgumentOutOfRangeException(nameof(settingsSyncType), settingsSyncType, null);
            }
        }

        /// <summary>
        /// Returns a tuple with success false (not an exception) when the server sends no usable
        /// data; transport errors propagate to the caller.
        /// </summary>
        private async Task<(Api.Shared.Settings.SettingsTemplate, List<Api.Shared.Settings.SettingsItem>, bool, Exception)?> GetSettingsFromAggregatorAsync(
            long? updated, CancellationToken ct)
        {
            // Unlike the save methods, this does not check for an empty DeviceId before sending.
            var request = new GetSettingsMethod.Request
            {
                DeviceId = _activeDevice.DeviceId,
                TemplateLastUpdated = updated
            };

            var response = await _getSettingsMethod.ExecuteAsync(request, ct)
                .ConfigureAwait(false);

            // A missing template is only an error on the first fetch (no updated stamp sent); with
            // a stamp, a null template means the cached one is still current. Autofon is let
            // through even with no settings, so the code below may run with null items and a null
            // template.
            if (response?.Settings == null || (response.SettingsTemplate == null && !updated.HasValue))
            {
                // On this failure path the return happens before any cache write, so the existing
                // items and template stay as they were.
                if (!App.IsProviderAutofon)
                {
                    return (null, null,false,
                        new Exception("Ошибка при получении настроек с сервера, кэш пустой"));
                }
            }

            // Null-conditional because the exempted provider can reach here with a null response.
            var settingsItems = response?.Settings;

            // Items are cached before the template check, so a failed template save never leaves a
            // fresh template paired with stale items; a null list is cached as well when the
            // Autofon path gets here.
            SaveSettingsItemsToCache(settingsItems);

            // The cached template is reused only when a stamp was sent. E.g. with updated set and
            // no template in the response, the cached template is returned; with no stamp, the
            // template must come from the response or the result holds null.
            Api.Shared.Settings.SettingsTemplate settingsTemplate = updated.HasValue ? GetSettingsTemplateFromCache() : null;

            if (response?.SettingsTemplate != null)
            {
                settingsTemplate = response.SettingsTemplate;

                // Replaces the cached template only when the server sends a new one.
                SaveSettingsTemplateToCache(settingsTemplate);
            }

            // Success is true here even on the exempt provider path where both values may be null.
            return (settingsTemplate, settingsItems, true, null);
        }

        /// <summary>
        /// Returns null when offline with nothing cached, on any failure before a cache exists, and
        /// when the server sends an empty list.
        /// </summary>
        private async Task<List<Api.Shared.Settings.SettingsTimer>> GetSettingsTimersDataAsync(SettingsSyncType settingsSyncType, CancellationToken ct)
        {
            // The timers loader returns a bare list, so every failure is reported as null or as
            // the cached list, with no exception object.
            if (IsExpired(SettingsTimersKey))
            {
                // Offline with an expired key returns null without reading whatever may still be
                // stored under the key.
                if (!ConnectivityHelper.HasInternetConnection())
                {
                    return null;
                }

                try
                {
                    return await GetSettingsTimersFromAggregatorAsync(ct).ConfigureAwait(false);
                }
                catch
                {
                    // The bare catch also swallows cancellation, which then looks the same as
                    // having no data.
                    return null;
                }
            }

            switch (settingsSyncType)
            {
                case SettingsSyncType.Update:
                    try
                    {
                        // An empty server list returns null rather than the cache, because that
                        // case returns normally instead of throwing; only exceptions fall back to
                        // the cache.
                        return await GetSettingsTimersFromAggregatorAsync(ct).ConfigureAwait(false);
                    }
                    catch
                    {
                        // Used only when the request threw; the cached list may be older than one
                        // day.
                        return GetSettingsTimersFromCache();
                    }
                case SettingsSyncType.PreferCache:
                    // Always false here, since an expired key already returned above, so
                    // PreferCache reads straight from the cache.
                    if (IsExpired(SettingsTimersKey))
                    {
                        try
                        {
                            return await GetSettingsTimersFromAggregatorAsync(ct).ConfigureAwait(false);
                        }
                        catch
                        {
                            return GetSettingsTimersFromCache();
                        }
                    }
                    
                    return GetSettingsTimersFromCache();
                // Never contacts the server and may return null when nothing is stored.
                case SettingsSyncType.CacheOnly:
                    return GetSettingsTimersFromCache();
                default:
                    throw new ArgumentOutOfRangeException(nameof(settingsSyncType), settingsSyncType, null);
            }
        }

        /// <summary>
        /// Unlike the settings request, this one also sends the device's Provider.
        /// </summary>
        private async Task<List<Api.Shared.Settings.SettingsTimer>> GetSettingsTimersFromAggregatorAsync(CancellationToken ct)
        {
            var request = new GetSettingsTimerMethod.Request
            {
                DeviceId = _activeDevice.DeviceId,
                Provider = _activeDevice.Provider
            };

            var response = await _getSettingsTimerMethod.ExecuteAsync(request, ct)
                .ConfigureAwait(false);

            // An empty server list is not cached, so the previous cached timers stay until they
            // expire and the caller gets null.
            if (response == null || response.Count == 0)
            {
                return null;
            }

            // Overwrites the cached list and restarts its one-day expiry.
            SaveSettingsTimersToCache(response);

            return response;
        }

        /// <summary>
        /// Items and timers expire after one day; the template key has its own lifetime.
        /// </summary>
        private const string SettingsItemsCacheKey = "SettingsItemsCacheKey";
        /// <summary>
        /// Applied through TimeSpan.FromDays when items are stored, and also subtracted in
        /// GetSettingsItemsCacheDateTime to work back to a store time.
        /// </summary>
        private const int SettingsItemsCacheExpireDays = 1;

        /// <summary>
        /// Returns null when nothing is stored under the key; expiry is tested separately through
        /// IsExpired, which is why callers check it before relying on freshness.
        /// </summary>
        private List<Api.Shared.Settings.SettingsItem> GetSettingsItemsFromCache()
        {
            return _cache.Get<List<Api.Shared.Settings.SettingsItem>>(SettingsItemsCacheKey);
        }

        /// <summary>
        /// Overwrites any earlier list, including with null, and restarts the expiry.
        /// </summary>
        private void SaveSettingsItemsToCache(List<Api.Shared.Settings.SettingsItem> settingsItems)
        {
            _cache.Add(SettingsItemsCacheKey, settingsItems, TimeSpan.FromDays(SettingsItemsCacheExpireDays));
        }

        private DateTime? GetSettingsItemsCacheDateTime()
        {
            // Reads the template key's expiration, not the items key, then subtracts the items
            // lifetime; e.g. an expiration of the 10th minus 1 day gives the 9th.
            var cacheDateTime = _cache.GetExpiration(SettingsTemplateKey);

            // Null when the cache reports no expiration for the key, e.g. before any template has
            // been stored.
            if (cacheDateTime == null)
            {
                return null;
            }
            
            // GetValueOrDefault cannot fall back to the default here because the null case has
            // already returned.
            return cacheDateTime.GetValueOrDefault()
                .AddDays(-SettingsItemsCacheExpireDays);
        }

        /// <summary>
        /// Shared by the template reads and writes, the template-expired checks and
        /// GetSettingsItemsCacheDateTime.
        /// </summary>
        private const string SettingsTemplateKey = "SettingsTemplateKey";

        /// <summary>
        /// Returns null when no template is stored.
        /// </summary>
        private Api.Shared.Settings.SettingsTemplate GetSettingsTemplateFromCache()
        {
            return _cache.Get<Api.Shared.Settings.SettingsTemplate>(SettingsTemplateKey);
        }

        private void SaveSettingsTemplateToCache(Api.Shared.Settings.SettingsTemplate settingsTemplate)
        {
            // Stored with no expiration argument, unlike items and timers, so the template's
            // lifetime is whatever the cache applies by default.
            _cache.Add(SettingsTemplateKey, settingsTemplate);
        }

        /// <summary>
        /// A single wrapper over the cache's expiry check, used for all three keys.
        /// </summary>
        private bool IsExpired(string cacheKey)
        {
            return _cache.IsExpired(cacheKey);
        }

        /// <summary>
        /// Kept separate from the settings keys, so the timers expire and refresh independently of
        /// the items and the template.
        /// </summary>
        private const string SettingsTimersKey = "SettingsTimersKey";
        /// <summary>
        /// One day, the same lifetime as the items; applied in SaveSettingsTimersToCache.
        /// </summary>
        private const int SettingsTimersCacheExpireDays = 1;

        /// <summary>
        /// Returns null when nothing is stored under the timers key.
        /// </summary>
        private List<Api.Shared.Settings.SettingsTimer> GetSettingsTimersFromCache()
        {
            return _cache.Get<List<Api.Shared.Settings.SettingsTimer>>(SettingsTimersKey);
        }

        /// <summary>
        /// Called after a successful fetch and after a successful send, and each call restarts the
        /// one-day expiry.
        /// </summary>
        private void SaveSettingsTimersToCache(List<Api.Shared.Settings.SettingsTimer> settingsTimers)
        {
            _cache.Add(SettingsTimersKey, settingsTimers, TimeSpan.FromDays(SettingsTimersCacheExpireDays));
        }

        #endregion

        #region Mappings

        /// <summary>
        /// Copies only Code and Value; it is also used for a parameter's Condition, so a null
        /// condition stays null.
        /// </summary>
        private static SettingsItem SettingsItemMapping(Api.Shared.Settings.SettingsItem settingItem)
        {
            if (settingItem == null)
            {
                return null;
            }

            return new SettingsItem
            {
                Code = settingItem.Code,
                Value = settingItem.Value
            };
        }

        /// <summary>
        /// Null entries map to null and are sent as such; no filtering happens here.
        /// </summary>
        private static Api.Shared.Settings.SettingsItem SettingsItemReverseMapping(SettingsItem settingItem)
        {
            // Used for the request, where null entries are kept, and for appending to the cache,
            // where callers filter them out first.
            if (settingItem == null)
            {
                return null;
            }

            return new Api.Shared.Settings.SettingsItem
            {
                Code = settingItem.Code,
                Value = settingItem.Value
            };
        }

        /// <summary>
        /// Parameters, Nodes and TimersSupport are passed straight to Select, which throws
        /// ArgumentNullException on a null source, so the template must carry all three
        /// collections.
        /// </summary>
        private static SettingsTemplate SettingsTemplateMapping(Api.Shared.Settings.SettingsTemplate settingsTemplate)
        {
            if (settingsTemplate == null)
            {
                return null;
            }

            return new SettingsTemplate
            {
                Id = settingsTemplate.Id,
                FirmwareVersion = settingsTemplate.FirmwareVersion,
                DeviceType = settingsTemplate.DeviceType,
                Parameters = settingsTemplate.Parameters
                    .Select(SettingsParameterMapping)
                    .ToArray(),
                Nodes = settingsTemplate.Nodes
                    .Select(SettingsNodeMapping)
                    .ToArray(),
                Provider = settingsTemplate.Provider,
                Created = settingsTemplate.Created,
                Updated = settingsTemplate.Updated,
                Title = settingsTemplate.Title,
                Generation = settingsTemplate.Generation,
                TimersSupport = settingsTemplate.TimersSupport.Select(SettingsTimerGroupMapping).ToArray()
            };
        }

        /// <summary>
        /// Type goes through the tolerant enum mapping, and list values are re-sorted by numeric
        /// code instead of keeping the server order.
        /// </summary>
        private static SettingsParameter SettingsParameterMapping(Api.Shared.Settings.SettingsParameter settingsParameter)
        {
            if (settingsParameter == null)
            {
                return null;
            }

            return new SettingsParameter
            {
                Id = settingsParameter.Id,
                SettingsTemplateNodeId = settingsParameter.SettingsTemplateNodeId,
                SettingsTemplateId = settingsParameter.SettingsTemplateId,
                Name = settingsParameter.Name,
                Description = settingsParameter.Description,
                Code = settingsParameter.Code,
                Order = settingsParameter.Order,
                Type = SettingsParameterTypeMapping(settingsParameter.Type),
                Readonly = settingsParameter.Readonly,
                Visible = settingsParameter.Visible,
                Condition = SettingsItemMapping(settingsParameter.Condition),
                Unit = settingsParameter.Unit,
                MinValue = settingsParameter.MinValue,
                MaxValue = settingsParameter.MaxValue,
                ShowMinimaxToUser = settingsParameter.ShowMinimaxToUser,
                Step = settingsParameter.Step,
                ValueFactor = settingsParameter.ValueFactor,
                ValueInverse = settingsParameter.ValueInverse,
                DisabledValue = settingsParameter.DisabledValue,
                ListValues = settingsParameter.ListValues
                    .Select(SettingsListItemMapping)
                    .OrderBy(s =>
                    {
                        // Codes are parsed with the invariant culture, and anything non-numeric
                        // sorts as 0. E.g. codes "10", "2" and "x" come out as "x", "2", "10";
                        // OrderBy is stable, so equal keys keep their server order.
                        return int.TryParse(s.Code, NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : 0;
                    })
                    .ToList()

            };
        }

        /// <summary>
        /// Null or an unknown value maps to None rather than throwing, so newer server types still
        /// display.
        /// </summary>
        private static SettingsParameterType SettingsParameterTypeMapping(Api.Shared.Settings.SettingsParameterType? settingsParameterType)
        {
            // The nullable value is switched on directly, and any value without a case falls
            // through to the None return below.
            if (settingsParameterType != null)
            {
                switch (settingsParameterType)
                {
                    case Api.Shared.Settings.SettingsParameterType.None:
                        return SettingsParameterType.None;
                    case Api.Shared.Settings.SettingsParameterType.Checkbox:
                        return SettingsParameterType.Checkbox;
                    case Api.Shared.Settings.SettingsParameterType.Range:
                        return SettingsParameterType.Range;
                    case Api.Shared.Settings.SettingsParameterType.List:
                        return SettingsParameterType.List;
                    case Api.Shared.Settings.SettingsParameterType.Bitmask:
                        return SettingsParameterType.Bitmask;
                    case Api.Shared.Settings.SettingsParameterType.Text:
                        return SettingsParameterType.Text;
                    case Api.Shared.Settings.SettingsParameterType.Phone:
                        return SettingsParameterType.Phone;
                    case Api.Shared.Settings.SettingsParameterType.Email:
                        return SettingsParameterType.Email;
                }
            }

            return SettingsParameterType.None;
        }

        /// <summary>
        /// Copies Id, Code and Name unchanged; the parameter mapping then sorts these items by
        /// Code.
        /// </summary>
        private static SettingsListItem SettingsListItemMapping(Api.Shared.Settings.SettingsListItem settingListItem)
        {
            if (settingListItem == null)
            {
                return null;
            }

            return new SettingsListItem
            {
                Id = settingListItem.Id,
                Code = settingListItem.Code,
                Name = settingListItem.Name
            };
        }

        /// <summary>
        /// The node's ParentId is copied as is; no tree is built here.
        /// </summary>
        private static SettingsNode SettingsNodeMapping(Api.Shared.Settings.SettingsNode settingsNode)
        {
            if (settingsNode == null)
            {
                return null;
            }

            return new SettingsNode
            {
                Id = settingsNode.Id,
                ParentId = settingsNode.ParentId,
                SettingsTemplateId = settingsNode.SettingsTemplateId,
                Type = SettingsNodeTypeMapping(settingsNode.Type),
                Title = settingsNode.Title,
                Description = settingsNode.Description,
                Order = settingsNode.Order,
                Icon = settingsNode.Icon
            };
        }

        /// <summary>
        /// Unknown node types fall back to None.
        /// </summary>
        private static SettingsNodeType SettingsNodeTypeMapping(Api.Shared.Settings.SettingsNodeType settingsNodeType)
        {
            // Maps each known value one to one; anything else becomes None.
            switch (settingsNodeType)
            {
                case Api.Shared.Settings.SettingsNodeType.None:
                    return SettingsNodeType.None;
                case Api.Shared.Settings.SettingsNodeType.Category:
                    return SettingsNodeType.Category;
                case Api.Shared.Settings.SettingsNodeType.Section:
                    return SettingsNodeType.Section;
                default:
                    return SettingsNodeType.None;
            }
        }

        /// <summary>
        /// DayOfWeek, Hours and Minutes are copied without range checks; only Period and Type are
        /// translated.
        /// </summary>
        private static SettingsTimer SettingsTimerMapping(Api.Shared.Settings.SettingsTimer settingsTimer)
        {
            if (settingsTimer == null)
            {
                return null;
            }

            return new SettingsTimer
            {
                DayOfWeek = settingsTimer.DayOfWeek,
                Hours = settingsTimer.Hours,
                Minutes = settingsTimer.Minutes,
                Period = SettingsTimerPeriodTypeMapping(settingsTimer.Period),
                Type = SettingsTimerTypeMapping(settingsTimer.Type)
            };
        }

        /// <summary>
        /// Mirrors SettingsTimerMapping field for field; a null timer becomes a null entry in the
        /// outgoing list.
        /// </summary>
        private static Api.Shared.Settings.SettingsTimer SettingsTimerReverseMapping(SettingsTimer settingsTimer)
        {
            if (settingsTimer == null)
            {
                return null;
            }

            return new Api.Shared.Settings.SettingsTimer
            {
                DayOfWeek = settingsTimer.DayOfWeek,
                Hours = settingsTimer.Hours,
                Minutes = settingsTimer.Minutes,
                Period = SettingsTimerPeriodTypeReverseMapping(settingsTimer.Period),
                Type = SettingsTimerTypeReverseMapping(settingsTimer.Type)
            };
        }

        /// <summary>
        /// A null or unknown period becomes OneTime in both directions, so an unrecognised value is
        /// resent as OneTime on save.
        /// </summary>
        private static SettingsTimerPeriodType SettingsTimerPeriodTypeMapping(Api.Shared.Settings.SettingsTimerPeriodType? settingsTimerPeriodType)
        {
            // Values other than the three known periods fall to the default case, and null falls
            // to the final return.
            if (settingsTimerPeriodType != null)
            {
                switch (settingsTimerPeriodType)
                {
                    case Api.Shared.Settings.SettingsTimerPeriodType.OneTime:
                        return SettingsTimerPeriodType.OneTime;
                    case Api.Shared.Settings.SettingsTimerPeriodType.EveryDay:
                        return SettingsTimerPeriodType.EveryDay;
                    case Api.Shared.Settings.SettingsTimerPeriodType.EveryWeek:
                        return SettingsTimerPeriodType.EveryWeek;
                    default:
                        return SettingsTimerPeriodType.OneTime;
                }
            }

            return SettingsTimerPeriodType.OneTime;
        }

        /// <summary>
        /// Mirror of the mapping above, so a timer loaded with an unknown period is saved back as
        /// OneTime.
        /// </summary>
        private static Api.Shared.Settings.SettingsTimerPeriodType SettingsTimerPeriodTypeReverseMapping(SettingsTimerPeriodType? settingsTimerPeriodType)
        {
            if (settingsTimerPeriodType != null)
            {
                switch (settingsTimerPeriodType)
                {
                    case SettingsTimerPeriodType.OneTime:
                        return Api.Shared.Settings.SettingsTimerPeriodType.OneTime;
                    case SettingsTimerPeriodType.EveryDay:
                        return Api.Shared.Settings.SettingsTimerPeriodType.EveryDay;
                    case SettingsTimerPeriodType.EveryWeek:
                        return Api.Shared.Settings.SettingsTimerPeriodType.EveryWeek;
                    default:
                        return Api.Shared.Settings.SettingsTimerPeriodType.OneTime;
                }
            }

            return Api.Shared.Settings.SettingsTimerPeriodType.OneTime;
        }

        /// <summary>
        /// A null or unknown timer type becomes None in both directions.
        /// </summary>
        private static SettingsTimerType SettingsTimerTypeMapping(Api.Shared.Settings.SettingsTimerType? settingsTimerType)
        {
            if (settingsTimerType != null)
            {
                switch (settingsTimerType)
                {
                    case Api.Shared.Settings.SettingsTimerType.None:
                        return SettingsTimerType.None;
                    case Api.Shared.Settings.SettingsTimerType.Time:
                        return SettingsTimerType.Time;
                    case Api.Shared.Settings.SettingsTimerType.Temperature:
                        return SettingsTimerType.Temperature;
                    default:
                        return SettingsTimerType.None;
                }
            }

            return SettingsTimerType.None;
        }

        /// <summary>
        /// Mirror of the mapping above; null or any unlisted value is sent as None.
        /// </summary>
        private static Api.Shared.Settings.SettingsTimerType SettingsTimerTypeReverseMapping(SettingsTimerType? settingsTimerType)
        {
            if (settingsTimerType != null)
            {
                switch (settingsTimerType)
                {
                    case SettingsTimerType.None:
                        return Api.Shared.Settings.SettingsTimerType.None;
                    case SettingsTimerType.Time:
                        return Api.Shared.Settings.SettingsTimerType.Time;
                    case SettingsTimerType.Temperature:
                        return Api.Shared.Settings.SettingsTimerType.Temperature;
                    default:
                        return Api.Shared.Settings.SettingsTimerType.None;
                }
            }

            return Api.Shared.Settings.SettingsTimerType.None;
        }

        /// <summary>
        /// Used for TimersSupport, which pairs a GroupId with a timer type through the same
        /// tolerant type mapping.
        /// </summary>
        private static SettingsTimerGroup SettingsTimerGroupMapping(Api.Shared.Settings.SettingsTimerGroup settingsTimerGroup)
        {
            if (settingsTimerGroup == null)
            {
                return null;
            }

            return new SettingsTimerGroup
            {
                GroupId = settingsTimerGroup.GroupId,
                Type = SettingsTimerTypeMapping(settingsTimerGroup.Type)
            };
        }

        #endregion
    }
}
