/*
 * Reads and saves a user's push-notification settings for one device through two API methods. It
 * keeps the last fetched response in a key-value barrel, so a caller can ask for that stored copy
 * instead of going to the network. GetPushSettings either reads the barrel or calls the get method
 * and overwrites the barrel entry, while SavePushSettings sends the put request and leaves the
 * barrel alone. Both turn a lost connection into a silent null or false, let ApiException reach
 * the caller, and log and swallow any other exception. The two static mappers copy the same seven
 * fields between the API item type and the model item type.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MonkeyCache;
using TeltaVia.Api.Exceptions;
using TeltaVia.Api.Methods;
using TeltaVia.Exceptions;
using TeltaVia.Extensions;
using TeltaVia.Models.Settings;
using TeltaVia.Services.Logging;

namespace TeltaVia.Services.Settings
{
    public class CachingPushSettingsProvider : ICachingPushSettingsProvider
    {
        private readonly IBarrel _cache;
        private readonly ILog _log;
        private readonly GetPushSettingsMethod _getPushSettingsMethod;
        private readonly PutPushSettingsMethod _putPushSettingsMethod;

        public CachingPushSettingsProvider(
            IBarrel cache,
            ILog log,
            GetPushSettingsMethod getPushSettingsMethod,
            PutPushSettingsMethod putPushSettingsMethod)
        {
            _cache = cache;
            _log = log;
            _getPushSettingsMethod = getPushSettingsMethod;
            _putPushSettingsMethod = putPushSettingsMethod;
        }

        private string GetPushSettingsKey(string userId, string deviceId)
        {
            // The key holds only the user and device ids, so requests that differ only by
            // observable object or group share one barrel entry, and each network read replaces
            // it.
            return $"PushSettings_{userId}_{deviceId}";
        }

        public async Task<PushSettingsItem[]> GetPushSettings(string userId, string deviceId, CancellationToken ct, bool getFromCache = false, string observableObjectId = null,
            string observableObjectGroupId = null)
        {
            _log.Debug("Get push-settings: start");

            // Both ids are checked before the cache flag is looked at, so empty ids throw even
            // when only a cached read was requested.
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentException("Передан пустой идентификатор пользователя при запросе настроек Push-уведомлений");
            }

            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentException("Передан пустой идентификатор устройства при запросе настроек Push-уведомлений");
            }

            var key = GetPushSettingsKey(userId, deviceId);

            // The cached path never falls back to the network: with the flag set, the result is
            // the stored copy or null.
            if (getFromCache)
            {
                try
                {
                    _log.Debug("Get push-settings: try get from cache");
                    // The barrel holds the raw API response, so mapping runs on every cached read;
                    // any exception raised while reading or mapping the entry is logged and
                    // becomes null.
                    var result = _cache.Get<GetPushSettingsMethod.Response>(key).Select(PushSettingsItemMapping).ToArray();
                    // An empty list is reported as null, so callers cannot tell "no settings"
                    // apart from a failed read.
                    return (result == null || result.Length == 0) ? null : result;
                }
                catch (Exception ex)
                {
                    _log.Debug("Get push-settings: exception get from cache");
                    _log.Error(ex);
                    return null;
                }
                finally
                {
                    _log.Debug("Get push-settings: end");
                }
            }

            // A missing connection ends in null with nothing logged; ApiException is rethrown
            // after a debug line; any other exception is logged as an error and also ends in null.
            try
            {
                _log.Debug("Get push-settings: try get from aggregator");

                var request = new GetPushSettingsMethod.Request
                {
                    UserId = userId,
                    DeviceId = deviceId,
                    ObservableObjectId = observableObjectId,
                    ObservableObjectGroupId = observableObjectGroupId
                };

                var response = await _getPushSettingsMethod.ExecuteAsync(request, ct);

                _log.Debug("Update push-settings cache");

                // The barrel is written before mapping, so a mapping failure still leaves the
                // fresh response cached for the next cached read.
                _cache.Add(key, response);

                var result = response.Select(PushSettingsItemMapping).ToArray();
                return (result == null || result.Length == 0) ? null : result;
            }
            catch (NoInternetConnectionException)
            { }
            catch (ApiException)
            {
                _log.Debug("Get push-settings: error from aggregator");
                throw;
            }
            catch (Exception ex)
            {
                _log.Debug("Get push-settings: exception");
                _log.Error(ex);
            }
            finally
            {
                _log.Debug("Get push-settings: end");
            }

            return null;
        }

        public async Task<bool> SavePushSettings(string userId, string deviceId, PushSettingsItem[] pushSettings, CancellationToken ct, string observableObjectId = null,
            string observableObjectGroupId = null)
        {
            _log.Debug("Save push-settings: start");

            // The result is true only after the put call completes; a null pushSettings array
            // makes Select throw inside the try, which lands in the general catch and gives false.
            try
            {
                var request = new PutPushSettingsMethod.Request
                {
                    UserId = userId,
                    DeviceId = deviceId,
                    ObservableObjectId = observableObjectId,
                    ObservableObjectGroupId = observableObjectGroupId,
                    PushSettings = pushSettings.Select(PushSettingsItemReverseMapping).ToList()
                };

                // The barrel is not updated after a save, so a later cached read still returns the
                // list last fetched from the network.
                await _putPushSettingsMethod.ExecuteAsync(request, ct);
                return true;
            }
            catch (NoInternetConnectionException)
            { }
            catch (ApiException)
            {
                _log.Debug("Save push-settings: error from aggregator");
                throw;
            }
            catch (Exception ex)
            {
                _log.Debug("Save push-settings: exception");
                _log.Debug(ex);
            }
            finally
            {
                _log.Debug("Save push-settings: end");
            }

            return false;
        }

        /// <summary>
        /// Copies Id, TemplateId, UserId, DeviceId, Title, Order and Value into the model item; a
        /// null item maps to null, so a null element in a response becomes a null entry in the
        /// result.
        /// </summary>
        public static PushSettingsItem PushSettingsItemMapping(Api.Shared.Settings.PushSettingsItem pushSettingsItem)
        {
            if (pushSettingsItem == null)
            {
                return null;
            }

            return new PushSettingsItem
            {
                Id = pushSettingsItem.Id,
                TemplateId = pushSettingsItem.TemplateId,
                UserId = pushSettingsItem.UserId,
                DeviceId = pushSettingsItem.DeviceId,
                Title = pushSettingsItem.Title,
                Order = pushSettingsItem.Order,
                Value = pushSettingsItem.Value
            };
        }
        /// <summary>
        /// Inverse of the mapping above, using the same seven fields; null stays null, so null
        /// entries in the saved array are sent as null items.
        /// </summary>
        public static TeltaVia.Api.Shared.Settings.PushSettingsItem PushSettingsItemReverseMapping(PushSettingsItem pushSettingsItem)
        {
            if (pushSettingsItem == null)
            {
                return null;
            }

            return new Api.Shared.Settings.PushSettingsItem
            {
                Id = pushSettingsItem.Id,
                TemplateId = pushSettingsItem.TemplateId,
                UserId = pushSettingsItem.UserId,
                DeviceId = pushSettingsItem.DeviceId,
                Title = pushSettingsItem.Title,
                Order = pushSettingsItem.Order,
                Value = pushSettingsItem.Value
            };
        }
    }
}
