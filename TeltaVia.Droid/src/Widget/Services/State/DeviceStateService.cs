/*
 * Fetches a device's state from the API and turns its main, alarm and additional state maps into a
 * DeviceState for the widget. GetDeviceStateAsync requests the response, then derives guard
 * states, indicator texts, car part image names, online flags and device time from it. The API
 * client and request method are created lazily on first use and then reused by the instance.
 * GetGuardState records in _isAlarmState whether any alarm was found, and GetDeviceStateAsync
 * reads that field right afterwards, so the guard states must be computed first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api;
using TeltaVia.Api.Exceptions;
using TeltaVia.Api.Extensions;
using TeltaVia.Api.Methods;
using TeltaVia.Api.Services;
using TeltaVia.Droid.Widget.Services.Api;
using GuardState = TeltaVia.Models.DeviceStates.GuardState;

namespace TeltaVia.Droid.Widget.Services.State
{
    public class DeviceStateService
    {
        private readonly AppDataService _appDataService;
        private ApiClient _apiClient;
        private GetDeviceStateMethod _getDeviceStateMethod;
        /// <summary>
        /// Overwritten by each GetGuardState call, so it holds the result for the response
        /// currently being mapped.
        /// </summary>
        private bool _isAlarmState;

        /// <summary>
        /// Read only by HasIndicatorPreferences. It lists the same keys that GetIndicatorStates
        /// fills, so both need the same entries.
        /// </summary>
        private readonly List<string> _indicatorKeyList = new List<string>
        {
            "balance",
            "fuel",
            "voltage",
            "reservedVoltage",
            "cardVoltage",
            "temperatureOut",
            "temperatureEngine",
            "temperatureMain",
            "temperatureIn",
            "cardLevel",
            "gsmLevel",
            "satelites",
            "speed",
            "mileage",
            "rpm",
        };

        public DeviceStateService(AppDataService appDataService)
        {
            _appDataService = appDataService;
        }

        /// <summary>
        /// Created on first access and reused afterwards; the GetDeviceStateMethod below is built
        /// over this client.
        /// </summary>
        private ApiClient ApiClient => _apiClient ?? (_apiClient = new ApiClient(_appDataService));

        private GetDeviceStateMethod GetDeviceStateMethod => _getDeviceStateMethod ?? (_getDeviceStateMethod = new GetDeviceStateMethod(ApiClient));

        /// <summary>
        /// An ApiException passes through unchanged. Every other failure, including a mapping error
        /// such as an unparseable time, is wrapped as a ServiceUnavailable ApiException carrying
        /// the message, so callers deal with one exception type.
        /// </summary>
        public async Task<DeviceState> GetDeviceStateAsync(string deviceId, CancellationToken ct)
        {
            try
            {
                var response = await GetDeviceStateResponseAsync(deviceId, ct);
                // Initializers run in written order, so GuardState is set, and _isAlarmState
                // updated, before IsAlert reads that field.
                var state = new DeviceState
                {
                    GuardState = GetGuardState(response.MainStates, response.AlarmStates, response.AdditionalStates),
                    Indicators = GetIndicatorStates(response.AdditionalStates),
                    CarState = GetCarState(response.MainStates, response.AlarmStates),
                    IsAlert = _isAlarmState,
                };

                // Webasto is appended only when no alarm was found; for example, main states guard
                // and webasto give [Guard, Webasto].
                if (!_isAlarmState && GetWebastoState(response.MainStates))
                {
                    state.GuardState = state.GuardState.ToList().Concat(new[] { GuardState.Webasto }).ToArray();
                }

                // First() cannot fail because GetGuardState always returns at least one entry. The
                // card flag is reported only when the leading state is Guard.
                if (state.GuardState.First() == GuardState.Guard && GetCardInsideSate(response.MainStates))
                {
                    state.IsCardInside = true;
                }

                // This is null when the map, the key or its value is missing. IsOnline then falls
                // back to false, and IsOnlineVisible is false, which tells that case apart from a
                // real offline value.
                bool? isOnlineDeviceState = GetOnlineState(response.MainStates);

                state.IsOnline = isOnlineDeviceState ?? default;
                state.IsOnlineVisible = isOnlineDeviceState.HasValue;

                state.DeviceTime = GetDeviceTime(response.AdditionalStates);

                return state;
            }
            catch (ApiException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ApiException(HttpStatusCode.ServiceUnavailable, new ApiError { Values = new[] { e.Message } });
            }
        }

        /// <summary>
        /// A blank id fails at once with NotAcceptable and a user-facing message, before any
        /// request is sent.
        /// </summary>
        public async Task<GetDeviceStateMethod.Response> GetDeviceStateResponseAsync(string deviceId, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                throw new ApiException(HttpStatusCode.NotAcceptable, new ApiError { Values = new[] { "Необходимо осуществить вход в приложение и выбрать устройство, а после этого обновить виджет." } });
            }

            GetDeviceStateMethod.Response response = await GetDeviceStateMethod.ExecuteAsync(new GetDeviceStateMethod.Request { DeviceId = deviceId }, ct).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Alarm flags are gathered first in a fixed order; if any are set, they are returned
        /// together and _isAlarmState becomes true. Otherwise main flags are tried in priority
        /// order and only the first match is returned, with Unknown as the fallback, so the result
        /// is never empty. Example: with no alarms and main valet and ign both true, the result is
        /// [ValetPlusIgnitionOn], not IgnitionOn, because that pair is checked earlier.
        /// </summary>
        private GuardState[] GetGuardState(Dictionary<string, bool?> mainStates, Dictionary<string, bool?> alarmStates, IReadOnlyDictionary<string, GetDeviceStateMethod.Parameter> additionalStates)
        {
            _isAlarmState = false;

            var stateList = new List<GuardState>();

            if (alarmStates.SafeGetValue("hijack"))
            {
                stateList.Add(GuardState.Hijack);
            }

            if (alarmStates.SafeGetValue("move"))
            {
                stateList.Add(GuardState.Move);
            }

            // Either brake flag adds a single Brake entry.
            if (alarmStates.SafeGetValue("hBrake") || alarmStates.SafeGetValue("brake"))
            {
                stateList.Add(GuardState.Brake);
            }

            if (alarmStates.SafeGetValue("ign"))
            {
                stateList.Add(GuardState.Ignition);
            }

            if (alarmStates.SafeGetValue("tilt"))
            {
                stateList.Add(GuardState.Tilt);
            }

            if (alarmStates.SafeGetValue("shockHigh"))
            {
                stateList.Add(GuardState.ShockHigh);
            }

            if (alarmStates.SafeGetValue("shockLow"))
            {
                stateList.Add(GuardState.ShockLow);
            }

            // Any true alarm key starting with "door", or a set hood or trunk flag, adds one
            // Hacking entry however many of them are set.
            if (alarmStates.Any(a => a.Key.StartsWith("door", StringComparison.Ordinal) && a.Value == true)
                || alarmStates.SafeGetValue("hood")
                || alarmStates.SafeGetValue("trunk"))
            {
                stateList.Add(GuardState.Hacking);
            }

            if (alarmStates.SafeGetValue("power"))
            {
                stateList.Add(GuardState.MainBatteryOff);
            }

            if (stateList.Count > 0)
            {
                _isAlarmState = true;

                return stateList.ToArray();
            }

            if (mainStates.SafeGetValue("alarm"))
            {
                return new[] { GuardState.Alarm };
            }

            if (mainStates.SafeGetValue("autostart"))
            {
                return new[] { GuardState.AutoStart };
            }

            if (mainStates.SafeGetValue("engineLocked"))
            {
                return new[] { GuardState.EngineLocked };
            }

            if (mainStates.SafeGetValue("valet") && mainStates.SafeGetValue("ign"))
            {
                return new[] { GuardState.ValetPlusIgnitionOn };
            }

            if (mainStates.SafeGetValue("valet"))
            {
                return new[] { GuardState.Valet };
            }

            if (mainStates.SafeGetValue("ign"))
            {
                return new[] { GuardState.IgnitionOn };
            }

            if (mainStates.SafeGetValue("activeGuard"))
            {
                return new[] { GuardState.ActiveGuard };
            }

            if (mainStates.SafeGetValue("partialGuard"))
            {
                return new[] { GuardState.PartialGuard };
            }

            if (mainStates.SafeGetValue("guard"))
            {
                return new[] { GuardState.Guard };
            }

            return new[] { GuardState.Unknown };
        }

        private bool GetWebastoState(Dictionary<string, bool?> mainStates)
        {
            return mainStates != null && mainStates.SafeGetValue("webasto");
        }

        /// <summary>
        /// A missing time yields 1970-01-01. Otherwise the numeric string goes through
        /// FromUnixTimestamp and is shifted by the app's HoursOffset; an offset of 3, for example,
        /// adds three hours. A non-numeric value makes long.Parse throw.
        /// </summary>
        private DateTime GetDeviceTime(IReadOnlyDictionary<string, GetDeviceStateMethod.Parameter> additionalStates)
        {
            string timeString = GetParameterState(additionalStates, "time");

            if (timeString == null)
            {
                return new DateTime(1970, 1, 1);
            }

            return long.Parse(timeString).FromUnixTimestamp().AddHours(_appDataService.HoursOffset);
        }

        /// <summary>
        /// Returns null both for an absent key and for a key mapped to a null parameter.
        /// </summary>
        private string GetParameterState(IReadOnlyDictionary<string, GetDeviceStateMethod.Parameter> additionalStates, string apiKey)
        {
            if (!additionalStates.ContainsKey(apiKey))
            {
                return null;
            }

            return additionalStates[apiKey]?.Value;
        }

        /// <summary>
        /// If the user marked at least one indicator as visible, only the marked ones are filled;
        /// if none is marked, every indicator present in the response is shown. Every key is always
        /// in the result, with null for hidden, missing or valueless entries.
        /// </summary>
        private Dictionary<string, string> GetIndicatorStates(IReadOnlyDictionary<string, GetDeviceStateMethod.Parameter> additionalStates)
        {
            bool hasIndicatorPreferences = HasIndicatorPreferences();

            string ToIndicatorState(string apiKey)
            {
                if (!additionalStates.ContainsKey(apiKey))
                {
                    return null;
                }

                if (hasIndicatorPreferences && !_appDataService.GetParameterStateIsVisibleInWidget(apiKey))
                {
                    return null;
                }

                var state = additionalStates[apiKey];

                if (state?.Value == null)
                {
                    return null;
                }

                var value = state.Value;

                // Numbers are parsed in invariant culture and reformatted in the current culture
                // with at most two decimals. Where that culture uses a dot, "12.3456" with unit
                // "V" becomes "12.35V" and "12.000" becomes "12V". Non-numeric text keeps its form
                // before the unit is appended.
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedValue))
                {
                    value = $"{parsedValue:0.##}";
                }

                return value + state.Unit;
            }

            return new Dictionary<string, string>
            {
                { "balance", ToIndicatorState("balance") },
                { "fuel", ToIndicatorState("fuel") },
                { "voltage", ToIndicatorState("voltage") },
                { "reservedVoltage", ToIndicatorState("reservedVoltage") },
                { "cardVoltage", ToIndicatorState("cardVoltage") },
                { "temperatureOut", ToIndicatorState("temperatureOut") },
                { "temperatureEngine", ToIndicatorState("temperatureEngine") },
                { "temperatureMain", ToIndicatorState("temperatureMain") },
                { "temperatureIn", ToIndicatorState("temperatureIn") },
                { "cardLevel", ToIndicatorState("cardLevel") },
                { "gsmLevel", ToIndicatorState("gsmLevel") },
                { "satelites", ToIndicatorState("satelites") },
                { "speed", ToIndicatorState("speed") },
                { "mileage", ToIndicatorState("mileage") },
                { "rpm", ToIndicatorState("rpm") },
            };
        }

        private bool HasIndicatorPreferences()
        {
            foreach (var key in _indicatorKeyList)
            {
                if (_appDataService.GetParameterStateIsVisibleInWidget(key))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Partial guard takes precedence over full guard: white for partial guard, blue for guard
        /// alone, and white otherwise.
        /// </summary>
        private string GetBodyColorName(bool isUnderGuard, bool isUnderPartialGuard)
        {
            if (isUnderPartialGuard)
            {
                return "white";
            }

            if (isUnderGuard)
            {
                return "blue";
            }

            return "white";
        }

        /// <summary>
        /// Builds image names by joining pieces with underscores. The body is "car_" plus the body
        /// color. Each part is the prefix, then "error" if its alarm flag is set or else the body
        /// color, then the part name, then "open" if its main flag is set, with null pieces
        /// dropped. Example: with guard on and doorFrontLeft true in both maps, door1 gets
        /// "car_error_door_1_open".
        /// </summary>
        private Dictionary<string, string> GetCarState(Dictionary<string, bool?> mainStates, Dictionary<string, bool?> alarmStates)
        {
            bool isUnderGuard = mainStates.SafeGetValue("guard");
            bool isUnderPartialGuard = mainStates.SafeGetValue("partialGuard");

            var prefix = "car";
            var bodyColor = GetBodyColorName(isUnderGuard, isUnderPartialGuard);

            string GetBodyState()
            {
                return $"{prefix}_{bodyColor}";
            }

            string GetColor(string name)
            {
                return alarmStates.SafeGetValue(name) ? "error" : bodyColor;
            }

            string GetOpenState(string name)
            {
                return mainStates.SafeGetValue(name) ? "open" : null;
            }

            string GetPartState(string apiName, string name)
            {
                var state = new[]
                {
                    prefix,
                    GetColor(apiName),
                    name,
                    GetOpenState(apiName),
                };

                return string.Join("_", state.Where(str => str != null));
            }

            // The dictionary keys differ from the image part names: door2 uses "door_3" and door3
            // uses "door_2".
            return new Dictionary<string, string>
            {
                { "body", GetBodyState() },
                { "bug", GetPartState("trunk", "bug") },
                { "cap", GetPartState("hood", "cap") },
                { "door1", GetPartState("doorFrontLeft", "door_1") },
                { "door2", GetPartState("doorFrontRight", "door_3") },
                { "door3", GetPartState("doorBackLeft", "door_2") },
                { "door4", GetPartState("doorBackRight", "door_4") },
            };
        }

        /// <summary>
        /// Returns the stored value itself, which can be null even when the key exists.
        /// </summary>
        private bool? GetOnlineState(Dictionary<string, bool?> mainStates)
        {
            if (mainStates == null)
            {
                return null;
            }

            if (!mainStates.ContainsKey("online"))
            {
                return null;
            }

            return mainStates["online"];
        }

        /// <summary>
        /// False when the map or the key is absent, or when the value is null.
        /// </summary>
        private bool GetCardInsideSate(Dictionary<string, bool?> mainStates)
        {
            if (mainStates == null)
            {
                return false;
            }

            if (!mainStates.ContainsKey("card"))
            {
                return false;
            }

            return mainStates["card"] ?? false;
        }
    }
}
