/*
 * Fetches the command list and the command groups for the active device from the API, sends
 * commands with an optional ccode, and keeps per-device quick-access flags in permanent local
 * settings. Each request and each settings key reads _activeDevice.DeviceId at call time, so
 * switching the active device changes which data is read or written. Each fetched command gets
 * icon names looked up by its TemplateId, and a separate table maps the same string keys to
 * Bluetooth LE commands. The quick-access lists are built by fetching the full list and filtering
 * it by the stored flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Methods;
using TeltaVia.Exceptions;
using TeltaVia.Models.Commands;
using TeltaVia.Services.Bluetooth;
using TeltaVia.Services.Device;
using TeltaVia.Services.Storage.PermanentLocalSettings;
using TeltaVia.Api.Shared;

namespace TeltaVia.Services.Control.CommandsProvider
{
    public class ApiCommandProvider : ICommandProvider
    {
        private readonly GetCommandsListMethod _getCommandsListMethod;
        private readonly GetGroupsCommandListMethod _getGroupsCommandListMethod;
        private readonly SendCommandMethod _sendCommandMethod;
        private readonly IActiveDevice _activeDevice;
        private readonly IPermanentLocalSettings _permanentLocalSettings;
        /// <summary>
        /// Suffix of every quick-access settings key, for commands and groups alike.
        /// </summary>
        private const string IsQuickAccess = "IsQuickAccess";
        /// <summary>
        /// Passed as the first argument of the group settings calls, where the command flag calls
        /// pass this; the get and set for groups must use the same value to reach the same entry.
        /// </summary>
        private const string GroupCommandPreferencesPrefix = "TeltaVia.ViewModels.Commands.GroupCommandViewModel";
        /// <summary>
        /// Icon names keyed by command TemplateId. Several ids share a name: 3, 4 and 9 all give
        /// status. Ids not listed get an empty icon.
        /// </summary>
        private readonly Dictionary<string, string> _icons = new Dictionary<string, string>
        {
            ["1"] = "phone",
            ["2"] = "parking",
            ["3"] = "status",
            ["4"] = "status",
            ["5"] = "balance",
            ["6"] = "reset",
            ["9"] = "status",
            ["10"] = "hijack_on",
            ["11"] = "hijack_off",
            ["12"] = "siren_on",
            ["13"] = "siren_on",
            ["101"] = "motor_on",
            ["102"] = "motor_off",
            ["103"] = "heater_on",
            ["104"] = "heater_off",
            ["105"] = "blocking",
            ["201"] = "guard_on",
            ["202"] = "guard_off",
            ["203"] = "security_on",
            ["204"] = "security_off",
            ["205"] = "trunk_guard_disable_off",
            ["301"] = "valet_on",
            ["302"] = "valet_off",
            ["401"] = "guard_off",
            ["402"] = "guard_on",
            ["403"] = "trunk_open_off",
            ["404"] = "handsfree_on",
            ["405"] = "handsfree_off",
            ["501"] = "turbo_on",
            ["502"] = "turbo_off",
            ["601"] = "internet_on",
            ["602"] = "internet_off",
            ["603"] = "ch_on",
            ["604"] = "ch_off",
            ["612"] = "relei",
            ["613"] = "ch1_on",
            ["614"] = "ch1_off",
            ["615"] = "relei",
            ["616"] = "ch2_on",
            ["617"] = "ch2_off",
            ["618"] = "relei",
            ["1002"]= "flat_mode_a",
            ["1003"]= "flat_mode_b"
        };
        /// <summary>
        /// Alternative icon set with the same keys as _icons, looked up on its own for the FlatIcon
        /// property; on/off pairs such as 101 and 102 share one image here.
        /// </summary>
        private readonly Dictionary<string, string> _flatIcons = new Dictionary<string, string>
        {
            ["1"] = "flat_17",
            ["2"] = "flat_6",
            ["3"] = "flat_4",
            ["4"] = "flat_4",
            ["5"] = "flat_7",
            ["6"] = "flat_9",
            ["9"] = "flat_4",
            ["10"] = "flat_21",
            ["11"] = "flat_22",
            ["12"] = "siren_on",
            ["13"] = "siren_on",
            ["101"] = "flat_3",
            ["102"] = "flat_3",
            ["103"] = "flat_15",
            ["104"] = "flat_15",
            ["105"] = "flat_13",
            ["201"] = "flat_20",
            ["202"] = "flat_19",
            ["203"] = "flat_on_security",
            ["204"] = "flat_off_security",
            ["205"] = "trunk_guard_disable_off",
            ["301"] = "flat_2",
            ["302"] = "flat_2",
            ["401"] = "flat_19",
            ["402"] = "flat_20",
            ["403"] = "trunk_open_off",
            ["404"] = "handsfree_on",
            ["405"] = "handsfree_off",
            ["501"] = "flat_5",
            ["502"] = "flat_5",
            ["601"] = "flat_internet_on",
            ["602"] = "flat_internet_on",
            ["603"] = "ch_on",
            ["604"] = "ch_off",
            ["612"] = "flat_8",
            ["613"] = "ch1_on",
            ["614"] = "ch1_off",
            ["615"] = "flat_8",
            ["616"] = "ch2_on",
            ["617"] = "ch2_off",
            ["618"] = "flat_8",
            ["1002"]= "flat_mode_a_on",
            ["1003"]= "flat_mode_b_on"
        };
        /// <summary>
        /// Bluetooth LE command for each key. Many keys map to USER_CMD_NONE, which is also what
        /// unknown keys return, so callers cannot tell the two cases apart.
        /// </summary>
        private readonly Dictionary<string, CommandsEnum> _starlineBleCommands = new Dictionary<string, CommandsEnum>
        {
            ["1"] = CommandsEnum.USER_CMD_NONE,
            ["2"] = CommandsEnum.USER_CMD_NONE,
            ["3"] = CommandsEnum.USER_CMD_NONE,
            ["4"] = CommandsEnum.USER_CMD_GPS_COORD_GET,
            ["5"] = CommandsEnum.USER_CMD_BALANCE_GET,
            ["6"] = CommandsEnum.USER_CMD_NONE,
            ["9"] = CommandsEnum.USER_CMD_NONE,
            ["10"] = CommandsEnum.USER_CMD_ANTIROBBERY_ON,
            ["11"] = CommandsEnum.USER_CMD_ANTIROBBERY_OFF,
            ["12"] = CommandsEnum.USER_CMD_SIGNAL,
            ["13"] = CommandsEnum.USER_CMD_PANIC,
            ["101"] = CommandsEnum.USER_CMD_ENGINE_START,
            ["102"] = CommandsEnum.USER_CMD_ENGINE_STOP,
            ["103"] = CommandsEnum.USER_CMD_ENG_HEAT_START,
            ["104"] = CommandsEnum.USER_CMD_ENG_HEAT_STOP,
            ["105"] = CommandsEnum.USER_CMD_NONE,
            ["201"] = CommandsEnum.USER_CMD_ARM,
            ["202"] = CommandsEnum.USER_CMD_DISARM,
            ["203"] = CommandsEnum.USER_CMD_NONE,
            ["204"] = CommandsEnum.USER_CMD_NONE,
            ["205"] = CommandsEnum.USER_CMD_NONE,
            ["301"] = CommandsEnum.USER_CMD_SERVICE_ON,
            ["302"] = CommandsEnum.USER_CMD_SERVICE_OFF,
            ["401"] = CommandsEnum.USER_CMD_UNLOCK,
            ["402"] = CommandsEnum.USER_CMD_LOCK,
            ["403"] = CommandsEnum.USER_CMD_TRUNK_OPEN,
            ["404"] = CommandsEnum.USER_CMD_HANDS_FREE_ON,
            ["405"] = CommandsEnum.USER_CMD_HANDS_FREE_OFF,
            ["501"] = CommandsEnum.USER_CMD_NONE,
            ["502"] = CommandsEnum.USER_CMD_NONE,
            ["601"] = CommandsEnum.USER_CMD_NONE,
            ["602"] = CommandsEnum.USER_CMD_NONE,
            ["603"] = CommandsEnum.USER_CMD_NONE,
            ["604"] = CommandsEnum.USER_CMD_NONE,
            ["612"] = CommandsEnum.USER_CMD_NONE,
            ["613"] = CommandsEnum.USER_CMD_NONE,
            ["614"] = CommandsEnum.USER_CMD_NONE,
            ["615"] = CommandsEnum.USER_CMD_NONE,
            ["616"] = CommandsEnum.USER_CMD_NONE,
            ["617"] = CommandsEnum.USER_CMD_NONE,
            ["618"] = CommandsEnum.USER_CMD_NONE,
            ["1002"] = CommandsEnum.USER_CMD_NONE,
            ["1003"] = CommandsEnum.USER_CMD_NONE
        };
        public ApiCommandProvider(GetCommandsListMethod getCommandsListMethod,
           GetGroupsCommandListMethod getGroupsCommandListMethod,
           SendCommandMethod sendCommandMethod,
           IActiveDevice activeDevice,
            IPermanentLocalSettings permanentLocalSettings)
        {
            _getCommandsListMethod = getCommandsListMethod;
            _getGroupsCommandListMethod = getGroupsCommandListMethod;
            _sendCommandMethod = sendCommandMethod;
            _activeDevice = activeDevice;
            _permanentLocalSettings = permanentLocalSettings;
        }

        /// <summary>
        /// Only Key and Title are copied from each group. The Select is not materialized, so each
        /// enumeration of the result builds new GroupCommand objects.
        /// </summary>
        public async Task<IEnumerable<GroupCommand>> GetGroupCommandsAsync(CancellationToken ct)
        {
            var groupDtos = await _getGroupsCommandListMethod.ExecuteAsync(
                new GetGroupsCommandListMethod.Request
                {
                    DeviceId = _activeDevice.DeviceId
                },
                ct
            );

            return groupDtos.Select(gc => new GroupCommand
            {
                Key = gc.Key,
                Title = gc.Title
            });
        }
        public async Task<IEnumerable<Command>> GetCommandsAsync(CancellationToken ct)
        {
            // Throws before any request is made when no device is selected.
            if (string.IsNullOrEmpty(_activeDevice.DeviceId))
                throw new NoSelectedVehicleException();
            // Name is filled from Description, both icons are looked up from TemplateId, and
            // GroupId comes from the DTO's Group field; ToArray materializes the list once.
            return (await _getCommandsListMethod.ExecuteAsync(
                new GetCommandsListMethod.Request
                {
                    DeviceId = _activeDevice.DeviceId
                },
                ct
            )).Select(c => new Command
            {
                Id = c.Id,
                Description = c.Description,
                ShortTitle = c.ShortTitle,
                Format = c.Format,
                Provider = c.Provider,
                SmsFormat = c.SmsFormat,
                TemplateId = c.TemplateId,
                Visible = c.Visible,
                Order = c.Order,
                Call = c.Call,
                Name = c.Description,
                Icon = CommandTemplateIdToIcon(c.TemplateId),
                FlatIcon = CommandTemplateIdToFlatIcon(c.TemplateId),
                GroupId = c.Group,
                Condition = c.Condition
            }).ToArray();
        }
        /// <summary>
        /// The API's CommandStatus is returned unchanged.
        /// </summary>
        public async Task<CommandStatus> SendCommandAsync(Command command, string ccodeValue, CancellationToken ct)
        {
            SendCommandMethod.Request request = new SendCommandMethod.Request
            {
                Id = command.Id,
                Provider = command.Provider,
                DeviceId = _activeDevice.DeviceId
            };
            // For example, ccodeValue "1234" sends CommandText "ccode=1234"; a null or empty value
            // leaves CommandText unset.
            if (!string.IsNullOrEmpty(ccodeValue))
                request.CommandText = "ccode=" + ccodeValue;
            return await _sendCommandMethod.ExecuteAsync(request, ct);
        }

        /// <summary>
        /// The key is TemplateId plus the suffix, for example "201.IsQuickAccess", stored per
        /// device with false as the default; commands that share a TemplateId therefore share one
        /// flag.
        /// </summary>
        public bool GetCommandQuickAccessState(Command command) =>
            _permanentLocalSettings.GetDeviceDependentProperty<bool>(this, _activeDevice.DeviceId, false,
                $"{command.TemplateId}.{IsQuickAccess}");

        public void SetCommandQuickAccessState(Command command, bool value) =>
            _permanentLocalSettings.SetDeviceDependentProperty(this, _activeDevice.DeviceId, value,
                $"{command.TemplateId}.{IsQuickAccess}");

        /// <summary>
        /// Fetches the full list again on every call, so it can also throw
        /// NoSelectedVehicleException, and keeps the commands whose stored flag is true;
        /// ConfigureAwait(false) lets the filtering run off the caller's context.
        /// </summary>
        public async Task<IEnumerable<Command>> GetQuickAccessedCommandsAsync(CancellationToken ct) =>
            (await GetCommandsAsync(ct).ConfigureAwait(false))
            .Where(GetCommandQuickAccessState)
            .ToList();

        /// <summary>
        /// Keyed by the group's Key plus the suffix under the group prefix, per device, with false
        /// as the default.
        /// </summary>
        public bool GetGroupCommandQuickAccessState(GroupCommand groupCommand) =>
            _permanentLocalSettings.GetDeviceDependentProperty<bool>(
                GroupCommandPreferencesPrefix,
                _activeDevice.DeviceId,
                false,
                $"{groupCommand.Key}.{IsQuickAccess}");

        public void SetGroupCommandQuickAccessState(GroupCommand groupCommand, bool value) =>
            _permanentLocalSettings.SetDeviceDependentProperty(
                GroupCommandPreferencesPrefix,
                _activeDevice.DeviceId,
                value,
                $"{groupCommand.Key}.{IsQuickAccess}");

        /// <summary>
        /// Same pattern for groups: it fetches every group and keeps those flagged, and ToList
        /// stores the filtered result once.
        /// </summary>
        public async Task<IEnumerable<GroupCommand>> GetQuickAccessedGroupCommandsAsync(CancellationToken ct) =>
            (await GetGroupCommandsAsync(ct).ConfigureAwait(false))
            .Where(GetGroupCommandQuickAccessState)
            .ToList();

        /// <summary>
        /// The empty check comes first because Dictionary.ContainsKey throws on a null key; missing
        /// or unknown ids give string.Empty rather than null.
        /// </summary>
        private string CommandTemplateIdToIcon(string id)
        {
            if (!string.IsNullOrEmpty(id) && _icons.ContainsKey(id))
                return _icons[id];
            return string.Empty;
        }
        /// <summary>
        /// Same lookup as CommandTemplateIdToIcon, against _flatIcons.
        /// </summary>
        private string CommandTemplateIdToFlatIcon(string id)
        {
            if (!string.IsNullOrEmpty(id) && _flatIcons.ContainsKey(id))
                return _flatIcons[id];
            return string.Empty;
        }
        /// <summary>
        /// Null, empty and unknown ids return USER_CMD_NONE.
        /// </summary>
        public CommandsEnum GetStarlineBleCommand(string commandId)
        {
            if (!string.IsNullOrEmpty(commandId) && _starlineBleCommands.ContainsKey(commandId))
                return _starlineBleCommands[commandId];
            return CommandsEnum.USER_CMD_NONE;
        }
    }
}
