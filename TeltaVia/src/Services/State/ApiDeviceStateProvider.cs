using MonkeyCache;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Extensions;
using TeltaVia.Api.Methods;
using TeltaVia.Extensions;
using TeltaVia.Models.Devices;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Services.Device;
using TeltaVia.Services.Logging;
using TeltaVia.Services.User;
using static TeltaVia.Api.Methods.GetDeviceStateMethod;

namespace TeltaVia.Services.State
{
    public class ApiDeviceStateProvider : IDeviceStateProvider
    {
        private readonly ICurrentUser _currentUser;
        private readonly IBarrel _cache;
        private readonly ILog _log;
        private readonly IActiveDevice _activeDevice;
        private readonly GetDeviceStateMethod _getDeviceStateMethod;
        private bool _isAlarmState = false;
        private const string DeviceStateKey = "DeviceState";

        public ApiDeviceStateProvider(
            ICurrentUser currentUser,
            IBarrel cache,
            ILog log,
            IActiveDevice activeDevice,
            GetDeviceStateMethod getDeviceStateMethod)
        {
            _currentUser = currentUser;
            _cache = cache;
            _log = log;
            _activeDevice = activeDevice;
            _getDeviceStateMethod = getDeviceStateMethod;
        }

        public ParameterState[] GetParameterStates(IReadOnlyDictionary<string, Parameter> additionalStates)
        {
            ParameterState ToParameterState(string apiKey, string icon, string description, string magiсSystemsType)
            {
                if (!additionalStates.ContainsKey(apiKey))
                {
                    return null;
                }

                Parameter state = additionalStates[apiKey];
                // A key that is present but has a null parameter or a null value yields null. The
                // caller filters nulls out, so such a reading simply disappears from the list.
                if (state?.Value != null)
                {
                    string value = state.Value;
                    if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double doubleValue))
                    {
                        // Keeps at most two fractional digits and drops trailing zeros. For
                        // example, 12.500 becomes "12,5" and 13.0 becomes "13", with the unit
                        // appended right after the value.
                        value = string.Format("{0:0.##}", doubleValue);
                    }

                    return new ParameterState
                    {
                        Key = apiKey,
                        Icon = icon,
                        Value = $"{value}{state.Unit}",
                        Unit = state.Unit,
                        Description = description,
                        MagicSystemsType = magiсSystemsType
                    };
                }
                return null;
            }

            ParameterState ToReservedVoltageParameterState(string apiKey, string icon, string description, string magisSystemsType)
            {
                // "Beacon".ToLower() compares against "beacon", so the device type must already be
                // lowercase to match. Only that device type under the MagicSystems provider hides the
                // reserve voltage reading.
                if (_activeDevice?.Device?.Type == "Beacon".ToLower() && App.IsProviderMagicSystems)
                {
                    return null;
                }
                return ToParameterState(apiKey, icon, description, magisSystemsType);
            }

            // The order of this array is the display order of the readings. Entries that come back
            // null are removed, so the result can be empty but never holds nulls.
            return new[]
            {
                ToParameterState("fuel", "info_5", "Уровень топлива", "fuel"),
                ToParameterState("voltage", "info_2", "Напряжение аккумулятора", "voltage"),
                ToReservedVoltageParameterState("reservedVoltage", "info_3", "Напряжение резервного питания", "reserved"),
                ToParameterState("cardVoltage", "battery", "Напряжение метки", null),
                ToParameterState("balance", "info_4", "Баланс", null),
                ToParameterState("temperatureOut", "info_9", "Температура снаружи", null),
                ToParameterState("temperatureEngine", "info_8", "Температура двигателя", "cJ"),
                ToParameterState("temperatureMain", "info_7", "Температура основная", "t_0"),
                ToParameterState("temperatureIn", "info_10", "Температура в салоне", null),
                ToParameterState("cardLevel", "signal", "Уровень сигнала метки", null),
                ToParameterState("gsmLevel", "info_1", "Уровень сигнала", null),
                ToParameterState("satelites", "sputnuk", "Спутники", null),
                ToParameterState("speed", "speed", "Скорость ТС", null),
                ToParameterState("mileage", "mileage", "Пробег", null),
                ToParameterState("rpm", "rpm", "Обороты двигателя", null),
            }.Where(p => p != null).ToArray();
        }

        private string GetParameterState(IReadOnlyDictionary<string, Parameter> additionalStates, string apiKey)
        {
            if (!additionalStates.ContainsKey(apiKey))
            {
                return null;
            }

            return additionalStates[apiKey]?.Value;
        }

        private string GetBodyColorName(bool isUnderGuard, bool isUnderPartialGuard)
        {
            // Partial guard takes precedence over full guard, so the body stays white even when
            // guard is also set.
            if (isUnderPartialGuard)
            {
                return "white";
            }
            else if (isUnderGuard)
            {
                return "blue";
            }
            else
            {
                return "white";
            }
        }

        private CarState GetCarState(Dictionary<string, bool?> mainStates, Dictionary<string, bool?> alarmStates)
        {
            bool isUnderGuard = mainStates.SafeGet("guard");
            bool isUnderPartialGuard = mainStates.SafeGet("partialGuard");
            string prefix = "Car".ToLower();
            string bodyColor = GetBodyColorName(isUnderGuard, isUnderPartialGuard);

            string GetBodyState()
            {
                return $"{prefix}_{bodyColor}";
            }

            string GetColor(string name)
            {
                if (alarmStates.SafeGet(name))
                {
                    return "error";
                }
                return bodyColor;
            }

            string GetOpenState(string name)
            {
                if (!mainStates.SafeGet(name))
                {
                    return null;
                }
                return "open";
            }

            string GetPartState(string apiName, string name)
            {
                // Null parts are dropped, so a closed part has no "_open" suffix. For example, an
                // alarmed open trunk gives "car_error_bug_open", and a closed door under guard
                // gives "car_blue_door_1".
                var values = new[] { prefix, GetColor(apiName), name, GetOpenState(apiName) };
                return string.Join("_", values.Where(str => str != null));
            }

            return new CarState
            {
                Body = GetBodyState(),
                Bug = GetPartState("trunk", "bug"),
                Cap = GetPartState("hood", "cap"),
                Door1 = GetPartState("doorFrontLeft", "door_1"),
                Door2 = GetPartState("doorFrontRight", "door_3"),
                Door3 = GetPartState("doorBackLeft", "door_2"),
                Door4 = GetPartState("doorBackRight", "door_4")
            };
        }

        private MotoState GetMotoState(Dictionary<string, bool?> mainStates)
        {
            bool isUnderGuard = mainStates.SafeGet("guard");
            bool isUnderPartialGuard = mainStates.SafeGet("partialGuard");
            string prefix = "Moto".ToLower();
            string bodyColor = GetBodyColorName(isUnderGuard, isUnderPartialGuard);
            string bodyState = $"{prefix}_{bodyColor}";

            return new MotoState
            {
                Body = bodyState
            };
        }

        private QuadroState GetQuadroState(Dictionary<string, bool?> mainStates)
        {
            bool isUnderGuard = mainStates.SafeGet("guard");
            bool isUnderPartialGuard = mainStates.SafeGet("partialGuard");
            string prefix = "Quadro".ToLower();
            string bodyColor = GetBodyColorName(isUnderGuard, isUnderPartialGuard);
            string bodyState = $"{prefix}_{bodyColor}";

            return new QuadroState
            {
                Body = bodyState
            };
        }

        private DeviceState ToDeviceState(Response response, VehicleType vehicleType)
        {
            var state = new DeviceState
            {
                ParameterStates = GetParameterStates(response.AdditionalStates),
                GuardState = GetGuardState(response.MainStates, response.AlarmStates, response.AdditionalStates),
                MainState = response.MainStates,
                IsAlert = _isAlarmState
            };

            // Webasto is appended only outside an alarm, and after the guard states, so the first
            // entry stays the primary state.
            if (!_isAlarmState && GetWebastoState(response.MainStates))
            {
                var states = state.GuardState.ToList();
                states.Add(GuardState.Webasto);
                state.GuardState = states.ToArray();
            }

            // First() is safe here because GetGuardState always returns at least one entry. The
            // card-inside flag is set only when the primary state is plain Guard.
            if (state.GuardState.First() == GuardState.Guard && GetCardInsideSate(response.MainStates))
            {
                state.IsCardInside = true;
            }

            switch (vehicleType)
            {
                case VehicleType.Car:
                    var carState = GetCarState(response.MainStates, response.AlarmStates);
                    // Smoke is derived from the finished guard states. This must run after the
                    // Webasto step, although Webasto itself does not affect it.
                    carState.IsSmoke = GetCarSmokeState(state.GuardState);
                    state.VehicleState = carState;
                    var isOnline = GetOnlineState(state.MainState);
                    // A missing "online" key, or a null value, hides the online indicator instead
                    // of showing the device as offline.
                    state.IsOnline = isOnline ?? false;
                    state.IsOnlineVisible = isOnline == null ? false : true;
                    state.DeviceTime = GetDeviceTime(response.AdditionalStates);
                    break;
                case VehicleType.Moto:
                    state.VehicleState = GetMotoState(response.MainStates);
                    break;
                case VehicleType.Quadro:
                    state.VehicleState = GetQuadroState(response.MainStates);
                    break;
                case VehicleType.Boat:
                    break;
                case VehicleType.None:
                    break;
                // Any new VehicleType member must be added to this switch, otherwise it throws.
                // Boat and None get no vehicle picture.
                default:
                    throw new ArgumentOutOfRangeException(nameof(vehicleType), vehicleType, null);
            }

            return state;
        }

        private GuardState[] GetGuardState(
            Dictionary<string, bool?> mainStates,
            Dictionary<string, bool?> alarmStates,
            IReadOnlyDictionary<string, Parameter> additionalStates)
        {
            // The alarm flag is reset here on every call. ToDeviceState reads _isAlarmState only
            // after this method has run, so the order of the initializer members matters. Because
            // the flag is a shared field, two conversions running concurrently can see each
            // other's value.
            _isAlarmState = false;

            var alarmStatesList = new List<GuardState>();

            if (alarmStates.SafeGet("hijack"))
            {
                alarmStatesList.Add(GuardState.Hijack);
            }
            if (alarmStates.SafeGet("move"))
            {
                alarmStatesList.Add(GuardState.Move);
            }
            if (alarmStates.SafeGet("hBrake") || alarmStates.SafeGet("brake"))
            {
                alarmStatesList.Add(GuardState.Brake);
            }
            if (alarmStates.SafeGet("ign"))
            {
                alarmStatesList.Add(GuardState.Ignition);
            }
            if (alarmStates.SafeGet("tilt"))
            {
                alarmStatesList.Add(GuardState.Tilt);
            }
            if (alarmStates.SafeGet("shockHigh"))
            {
                alarmStatesList.Add(GuardState.ShockHigh);
            }
            if (alarmStates.SafeGet("shockLow"))
            {
                alarmStatesList.Add(GuardState.ShockLow);
            }
            // Any alarm key starting with "door" counts as a break-in, including door keys not
            // listed elsewhere. A null value counts as false.
            if (alarmStates.Any(a => a.Key.StartsWith("door", StringComparison.Ordinal) && a.Value.GetValueOrDefault()) ||
                alarmStates.SafeGet("hood") ||
                alarmStates.SafeGet("trunk"))
            {
                alarmStatesList.Add(GuardState.Hacking);
            }
            if (alarmStates.SafeGet("power"))
            {
                alarmStatesList.Add(GuardState.MainBatteryOff);
            }

            // Alarm states win over everything else. When any alarm is set, only the alarm list is
            // returned, in the fixed order of the checks above, and the main-state checks below
            // are skipped.
            if (alarmStatesList.Count > 0)
            {
                _isAlarmState = true;
                return alarmStatesList.ToArray();
            }

            // For the MagicSystems provider, the working mode replaces the whole main-state
            // evaluation. An empty mode or "custom" gives Unknown. An unrecognised mode falls
            // through to the main-state checks below. Note that "custom" is compared
            // case-sensitively, but the modes are compared in lowercase.
            if (App.IsProviderMagicSystems)
            {
                var workingMode = GetParameterState(additionalStates, "workingMode");
                if (string.IsNullOrWhiteSpace(workingMode) || workingMode.Equals("custom"))
                {
                    return new[] { GuardState.Unknown };
                }
                if (workingMode.ToLower().Equals("modea"))
                {
                    return new[] { GuardState.DraradorModeA };
                }
                if (workingMode.ToLower().Equals("modeb"))
                {
                    return new[] { GuardState.DraradorModeB };
                }
            }

            var states = new List<GuardState>();

            // Engine lock does not end the evaluation. It is kept in front of whichever single
            // state follows, so the result holds either one or two entries.
            if (mainStates.SafeGet("engineLocked"))
            {
                states.Add(GuardState.EngineLocked);
            }
            // The checks below run in priority order and the first match returns. For example,
            // valet together with ignition gives ValetPlusIgnitionOn rather than Valet or
            // IgnitionOn, and guard is reported only when nothing above it applies.
            if (mainStates.SafeGet("alarm"))
            {
                states.Add(GuardState.Alarm);
                return states.ToArray();
            }
            if (mainStates.SafeGet("autostart"))
            {
                states.Add(GuardState.AutoStart);
                return states.ToArray();
            }
            if (mainStates.SafeGet("valet") && mainStates.SafeGet("ign"))
            {
                states.Add(GuardState.ValetPlusIgnitionOn);
                return states.ToArray();
            }
            if (mainStates.SafeGet("valet"))
            {
                states.Add(GuardState.Valet);
                return states.ToArray();
            }
            if (mainStates.SafeGet("ign"))
            {
                states.Add(GuardState.IgnitionOn);
                return states.ToArray();
            }
            if (mainStates.SafeGet("activeGuard"))
            {
                states.Add(GuardState.ActiveGuard);
                return states.ToArray();
            }
            if (mainStates.SafeGet("partialGuard"))
            {
                states.Add(GuardState.PartialGuard);
                return states.ToArray();
            }
            if (mainStates.SafeGet("guard"))
            {
                states.Add(GuardState.Guard);
                return states.ToArray();
            }

            states.Add(GuardState.Unknown);
            return states.ToArray();
        }

        private bool GetCarSmokeState(GuardState[] guardStates)
        {
            if (guardStates == null || guardStates.Length == 0)
            {
                return false;
            }

            return guardStates.Contains(GuardState.AutoStart) || guardStates.Contains(GuardState.IgnitionOn);
        }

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

            return mainStates["card"].GetValueOrDefault();
        }

        private bool GetWebastoState(Dictionary<string, bool?> mainStates)
        {
            if (mainStates == null)
            {
                return false;
            }
            return mainStates.SafeGet("webasto");
        }

        private DateTime GetDeviceTime(IReadOnlyDictionary<string, Parameter> additionalStates)
        {
            var time = GetParameterState(additionalStates, "time");
            if (time == null)
            {
                // With no "time" parameter, the result is midnight 1970-01-01 with an unspecified
                // kind, and no hour offset is applied.
                return new System.DateTime(1970, 1, 1);
            }
            // A non-numeric time value makes long.Parse throw, and the exception propagates to the
            // caller. The user's hour offset is then added to the converted timestamp.
            return long.Parse(time).FromUnixTimestamp().AddHours(_currentUser.HoursOffset);
        }

        public async Task<DeviceState> GetDeviceStateAsync(string deviceId, CancellationToken ct, bool getFromCache)
        {
            if (getFromCache)
            {
                try
                {
                    _log.Debug("Get device state from cache");
                    // A cache read failure is only logged, and the code then falls back to the API
                    // below.
                    var cachedResponse = _cache.Get<Response>(DeviceStateKey);
                    if (cachedResponse != null)
                    {
                        // The vehicle type is always Car here, so both cached and fresh responses
                        // get the car picture, online status and device time.
                        return ToDeviceState(cachedResponse, VehicleType.Car);
                    }
                }
                catch (Exception ex)
                {
                    _log.Debug("Error get device state from cache");
                    _log.Debug(ex);
                }
            }
            _log.Debug("Get device state from API");
            var response = await GetDeviceStateResponseAsync(deviceId, ct);
            // A blank device id gives no response and no state.
            if (response == null)
            {
                return null;
            }
            _log.Debug("Update state cache");
            _cache.Add(DeviceStateKey, response);
            return ToDeviceState(response, VehicleType.Car);
        }

        private async Task<Response> GetDeviceStateResponseAsync(string deviceId, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                // A blank device id returns null without calling the API.
                return null;
            }

            var response = await _getDeviceStateMethod.ExecuteAsync(
                new Request
                {
                    DeviceId = deviceId
                },
                ct).ConfigureAwait(false);
            return response;
        }

        public async Task<Response> GetDeviceStateResponseFromCacheAsync(CancellationToken ct)
        {
            try
            {
                _log.Debug("Get device state from cache");
                var cachedResponse = _cache.Get<Response>(DeviceStateKey);
                // This returns whatever the cache holds, including null. The API is reached only
                // when the cache read throws.
                return cachedResponse;
            }
            catch (Exception ex)
            {
                _log.Debug("Error get device state from cache");
                _log.Debug(ex);
            }
            _log.Debug("Get device state from API");
            return await GetDeviceStateResponseAsync(_activeDevice.DeviceId, ct);
        }

        public DeviceState GetDeviceStateWithBleDeviceStateMerge(DeviceState bleDeviceState)
        {
            Response deviceState = null;
            try
            {
                _log.Debug("Get device state from cache");
                deviceState = _cache.Get<Response>(DeviceStateKey);
            }
            catch (Exception ex)
            {
                _log.Debug("Error get device state from cache");
                _log.Debug(ex);
            }

            if (deviceState == null)
            {
                // With no cached response, the merge starts from an empty response. This assumes
                // the response creates its dictionaries itself.
                deviceState = new Response();
            }

            _log.Debug("Merge ble device state");
            MergeAlarmStates(deviceState.AlarmStates, "hijack", bleDeviceState.AlarmStates.Hijack);
            MergeAlarmStates(deviceState.AlarmStates, "hBrake", bleDeviceState.AlarmStates.HBrake);
            MergeAlarmStates(deviceState.AlarmStates, "brake", bleDeviceState.AlarmStates.Brake);
            MergeAlarmStates(deviceState.AlarmStates, "ign", bleDeviceState.AlarmStates.Ign);
            MergeAlarmStates(deviceState.AlarmStates, "tilt", bleDeviceState.AlarmStates.Tilt);
            MergeAlarmStates(deviceState.AlarmStates, "shockHigh", bleDeviceState.AlarmStates.ShockHigh);
            MergeAlarmStates(deviceState.AlarmStates, "shockLow", bleDeviceState.AlarmStates.ShockLow);
            // The BLE link reports a single door flag, so it is copied onto both front doors only.
            // The back door keys keep their cached values.
            MergeAlarmStates(deviceState.AlarmStates, "doorFrontLeft", bleDeviceState.AlarmStates.Door);
            MergeAlarmStates(deviceState.AlarmStates, "doorFrontRight", bleDeviceState.AlarmStates.Door);
            MergeAlarmStates(deviceState.AlarmStates, "hood", bleDeviceState.AlarmStates.Hood);
            MergeAlarmStates(deviceState.AlarmStates, "trunk", bleDeviceState.AlarmStates.Trunk);
            MergeAlarmStates(deviceState.AlarmStates, "move", bleDeviceState.AlarmStates.Move);

            MergeMainStates(deviceState.MainStates, "alarm", bleDeviceState.MainStates.Alarm);
            MergeMainStates(deviceState.MainStates, "autostart", bleDeviceState.MainStates.Autostart);
            MergeMainStates(deviceState.MainStates, "valet", bleDeviceState.MainStates.Valet);
            MergeMainStates(deviceState.MainStates, "ign", bleDeviceState.MainStates.Ign);
            MergeMainStates(deviceState.MainStates, "guard", bleDeviceState.MainStates.Guard);
            MergeMainStates(deviceState.MainStates, "webasto", bleDeviceState.MainStates.Webasto);
            MergeMainStates(deviceState.MainStates, "trunk", bleDeviceState.MainStates.Trunk);
            MergeMainStates(deviceState.MainStates, "hood", bleDeviceState.MainStates.Hood);
            MergeMainStates(deviceState.MainStates, "doorFrontLeft", bleDeviceState.MainStates.Door);
            MergeMainStates(deviceState.MainStates, "doorFrontRight", bleDeviceState.MainStates.Door);

            // Additional readings are only overwritten when the key already exists. Starting from
            // an empty response, the BLE readings are therefore dropped. The values are formatted
            // with the current culture, and GetParameterStates later normalises them.
            MergeAdditionalStates(deviceState.AdditionalStates, "voltage", bleDeviceState.AdditionalStates.Voltage.ToString());
            MergeAdditionalStates(deviceState.AdditionalStates, "speed", bleDeviceState.AdditionalStates.Speed.ToString());
            MergeAdditionalStates(deviceState.AdditionalStates, "temperatureEngine", bleDeviceState.AdditionalStates.TemperatureEngine.ToString());
            MergeAdditionalStates(deviceState.AdditionalStates, "temperatureIn", bleDeviceState.AdditionalStates.TemperatureIn.ToString());
            MergeAdditionalStates(deviceState.AdditionalStates, "balance", bleDeviceState.AdditionalStates.Balance.ToString());
            MergeAdditionalStates(deviceState.AdditionalStates, "gsmLevel", bleDeviceState.AdditionalStates.Gsm.ToString());

            _log.Debug("Merge ble device state finished");
            // The merged result replaces the cached API response, so later cache reads return the
            // BLE-updated values.
            _cache.Add(DeviceStateKey, deviceState);

            return ToDeviceState(deviceState, VehicleType.Car);
        }

        /// <summary>
        /// This always writes a definite true or false, so a merged key never holds null.
        /// </summary>
        private void MergeAlarmStates(Dictionary<string, bool?> alarmStates, string key, bool mergedValue)
        {
            if (alarmStates.ContainsKey(key))
            {
                alarmStates[key] = mergedValue;
            }
            else
            {
                alarmStates.Add(key, mergedValue);
            }
        }

        private void MergeMainStates(Dictionary<string, bool?> mainStates, string key, bool mergedValue)
        {
            if (mainStates.ContainsKey(key))
            {
                mainStates[key] = mergedValue;
            }
            else
            {
                mainStates.Add(key, mergedValue);
            }
        }

        private void MergeAdditionalStates(Dictionary<string, Parameter> additionalStates, string key, string mergedValue)
        {
            if (additionalStates.ContainsKey(key))
            {
                additionalStates[key].Value = mergedValue;
            }
        }
    }
}
