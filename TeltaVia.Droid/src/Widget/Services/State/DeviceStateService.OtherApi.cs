/*
 * Turns one device's raw API state into the DeviceState model that the widget displays.
 * GetDeviceStateAsync first obtains an authorized device-state client and fetches the state. It
 * then loads the device description from that state's id, model, protocol and optional protocol
 * file. From state and description it derives three views: formatted indicator values, car-part
 * icons and guard entries. The API, authorization and device services are created lazily and kept,
 * all on one ApiClient instance. Credentials and the hours offset come from the shared
 * AppDataService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Exceptions;

namespace TeltaVia.Droid.Widget.Services.State
{
    public class DeviceStateService
    {
        /// <summary>
        /// Supplies the username, decrypted password, hours offset and active device id. It is the
        /// caller's instance, shared rather than created here.
        /// </summary>
        private readonly AppDataService AppDataService;

        public DeviceStateService(AppDataService appDataService)
        {
            AppDataService = appDataService;
        }

        /// <summary>
        /// ApiClient, AuthorizationService and DeviceService are each built on first access and
        /// reused. The latter two are constructed with the same ApiClient.
        /// </summary>
        private TeltaVia.Api.IApiClient _apiClient;
        private TeltaVia.Api.IApiClient ApiClient
        {
            get
            {
                if (_apiClient != null)
                    return _apiClient;
                _apiClient = new TeltaVia.Api.ApiClient();
                return _apiClient;
            }
        }

        private TeltaVia.Services.User.IAuthorizationService _authorizationService;
        private TeltaVia.Services.User.IAuthorizationService AuthorizationService
        {
            get
            {
                if (_authorizationService != null)
                    return _authorizationService;
                _authorizationService = new TeltaVia.Services.User.AuthorizationService(ApiClient);
                return _authorizationService;
            }
        }

        private TeltaVia.Services.Device.IDeviceService _deviceService;
        private TeltaVia.Services.Device.IDeviceService DeviceService
        {
            get
            {
                if (_deviceService != null)
                    return _deviceService;
                _deviceService = new TeltaVia.Services.Device.DeviceService(ApiClient, AuthorizationService);
                return _deviceService;
            }
        }

        private TeltaVia.Services.Device.IDeviceStateService _deviceStateService;
        /// <summary>
        /// If a client exists, it is returned after re-authorizing whenever CheckApiToken reports
        /// false; otherwise a new one is built with a fresh token. Authorization uses the stored
        /// username and decrypted password with no cancellation, so a slow login cannot be
        /// cancelled by the caller's token.
        /// </summary>
        private async Task<TeltaVia.Services.Device.IDeviceStateService> GetDeviceStateServiceAsync()
        {
            if (_deviceStateService != null)
            {
                if (_deviceStateService.CheckApiToken() == false)
                {
                    var password = await AppDataService.GetPasswordAsync();
                    var token = await AuthorizationService.AuthorizeUserAsync(AppDataService.Username, password, CancellationToken.None);
                    _deviceStateService.SetApiToken(token);
                }
                return _deviceStateService;
            }

            {
                // Reached only when no client exists yet. The hours offset is fixed here at
                // creation, so a later change in AppDataService does not reach the cached client.
                var password = await AppDataService.GetPasswordAsync();
                var token = await AuthorizationService.AuthorizeUserAsync(AppDataService.Username, password, CancellationToken.None);
                _deviceStateService = new TeltaVia.Services.Device.DeviceStateService(ApiClient, token, AppDataService.HoursOffset);
                return _deviceStateService;
            }
        }

        public async Task<DeviceState> GetDeviceStateAsync(string id, CancellationToken cancellationToken)
        {
            // The authorized client must exist before the fetch. The state then supplies the id,
            // model and protocol needed to load the device, and the three helpers below need both.
            var deviceStateService = await GetDeviceStateServiceAsync();

            var apiResponse = await deviceStateService.GetDeviceState(id, cancellationToken);

            var state = apiResponse.Device;

            // A ProtocolDevice of "x1" gives the path ".x1.protocol.json". An empty or null
            // ProtocolDevice passes null to LoadDeviceAsync.
            var protocolPath = string.IsNullOrEmpty(state.ProtocolDevice) ? null : $".{state.ProtocolDevice}.protocol.json";
            var device = await DeviceService.LoadDeviceAsync(state.Id, state.Model, state.Protocol, protocolPath, cancellationToken);

            var indicators = GetDeviceIndicators(state, device);
            var carState = GetDeviceCarState(state, device);
            var guardState = GetDeviceGuardState(state, device);

            // IsOnlineVisible is null when the device has no "isOnline" parameter state. ObjectId
            // is copied into IObject.
            return new DeviceState
            {
                Id = state.Id,
                IObject = state.ObjectId,
                ObjectName = state.ObjectName,
                IsOnlineVisible = device.GetParameterState("isOnline")?.Visible,
                IsOnline = state.IsOnline,
                DeviceTime = state.DeviceTime,
                CarState = carState,
                IsCardInside = state.IsCardInside,
                Indicators = indicators,
                GuardState = guardState,
                IsAlert = state.IsAlert
            };
        }

        /// <summary>
        /// Keeps parameters that are internally visible and enabled for the widget, then
        /// inner-joins them with the reported values by key, so parameters with no reported value
        /// drop out. Each key maps to its value formatted with unit. ToDictionary throws if two
        /// joined rows share a key, for example a key repeated in state.Params.
        /// </summary>
        public Dictionary<string, string> GetDeviceIndicators(Api.Models.DeviceState state, TeltaVia.Services.Device.Device device)
        {
            return device.Parameters
                .Where(p => p.InternalVisible && GetDeviceParameterStateVisibility(device.Id, p.Key))
                .Join(state.Params,
                    p => p.Key,
                    s => s.Key,
                    (p, s) =>
                    {
                        var formatedValue = device.FormatParameterValueWithUnit(p, s.Value);
                        return new IndicatorState
                        {
                            Key = p.Key,
                            FormatedValue = formatedValue
                        };
                    })
                .ToDictionary(c => c.Key, c => c.FormatedValue);
        }

        private bool GetDeviceParameterStateVisibility(string deviceId, string parameterStateKey)
        {
            // Without a stored active device, nothing is shown in the widget.
            if (string.IsNullOrEmpty(AppDataService.DeviceId))
                return false;
            return AppDataService.GetParameterStateIsVisibleInWidget(parameterStateKey);
        }

        /// <summary>
        /// Walks a fixed list of car parts in order. A part is included only when its parameter key
        /// resolves, the parameter exists, is boolean, is internally visible and has a reported
        /// value. The result maps the part name, not the parameter key, to an icon path.
        /// </summary>
        public Dictionary<string, string> GetDeviceCarState(Api.Models.DeviceState state, TeltaVia.Services.Device.Device device)
        {
            var names = new[] { "body", "cap", "bug", "door1", "door2", "door3", "door4" };

            var carStateList = new List<CarState>();

            foreach (var name in names)
            {
                var key = device.GetParameterKey(name);
                if (key == null)
                    continue;

                var parameter = device.FindParameter(key);

                if (parameter == null)
                    continue;

                if (!parameter.ValueTypeIsBoolean())
                    continue;

                if (!parameter.InternalVisible)
                    continue;

                // The first reported entry with this key is used. A missing entry or a null value
                // skips the part.
                var value = state.Params.FirstOrDefault(p => p.Key == key)?.Value;
                if (value == null)
                    continue;

                var colorTag = parameter.ToColorTag();
                // The icon file depends on both the current value and the parameter's colour tag.
                var image = device.GetIconFilePath(value, colorTag);

                // Extended parameters take icons from the protocol-device set: protocol "p",
                // device "d" and image "on.png" give "p.d.on.png". When ProtocolDevice is empty
                // the part is left out. Other parameters give "p.on.png".
                if (parameter.Extended == true)
                {
                    if (!string.IsNullOrEmpty(state.ProtocolDevice))
                        carStateList.Add(
                            new CarState
                            {
                                Key = name,
                                Icon = $"{state.Protocol}.{state.ProtocolDevice}.{image}"
                            });
                }
                else
                {
                    carStateList.Add(
                        new CarState
                        {
                            Key = name,
                            Icon = $"{state.Protocol}.{image}"
                        });
                }
            }

            // Each name from the distinct list is added at most once, so ToDictionary meets no
            // duplicate keys here.
            return carStateList.ToDictionary(c => c.Key, c => c.Icon);
        }

        /// <summary>
        /// Applies the same filters and icon rules as GetDeviceCarState to the four guard names.
        /// Each entry also records the parameter's name as Status and a display Name made of the
        /// parameter title, a space and that name.
        /// </summary>
        public GuardState[] GetDeviceGuardState(Api.Models.DeviceState state, TeltaVia.Services.Device.Device device)
        {
            var names = new[] { "ignition", "guard", "autostart", "doors" };

            var guardStateIcons = new List<GuardState>();

            foreach (var name in names)
            {
                var key = device.GetParameterKey(name);
                if (key == null)
                    continue;

                var parameter = device.FindParameter(key);

                if (parameter == null)
                    continue;

                if (!parameter.ValueTypeIsBoolean())
                    continue;

                if (!parameter.InternalVisible)
                    continue;

                var value = state.Params.FirstOrDefault(p => p.Key == key)?.Value;
                if (value == null)
                    continue;

                var colorTag = parameter.ToColorTag();
                var image = device.GetIconFilePath(value, colorTag);

                if (parameter.Extended == true)
                {
                    if (!string.IsNullOrEmpty(state.ProtocolDevice))
                        guardStateIcons.Add(new GuardState
                        {
                            Key = name,
                            Icon = $"{state.Protocol}.{state.ProtocolDevice}.{image}",
                            Status = parameter.Name,
                            Name = $"{device.GetParameterTitle(key)} {parameter.Name}"
                        });
                }
                else
                {
                    guardStateIcons.Add(new GuardState
                    {
                        Key = name,
                        Icon = $"{state.Protocol}.{image}",
                        Status = parameter.Name,
                        Name = $"{device.GetParameterTitle(key)} {parameter.Name}"
                    });
                }
            }

            // A lone entry is flagged as a single icon. With two to four entries none is flagged,
            // and an empty result stays empty.
            if (guardStateIcons.Count == 1)
            {
                var icon = guardStateIcons.First();
                icon.IsSingleIcon = true;
            }

            return guardStateIcons.ToArray();
        }

        /// <summary>
        /// Replaces the token on the cached client, so GetDeviceStateAsync must have created that
        /// client before this is called. The result is always true.
        /// </summary>
        public bool SetApiToken(string apiToken)
        {
            _deviceStateService.SetApiToken(apiToken);
            return true;
        }
    }
}
