/*
 * Wraps another command provider and keeps its command and group-command lists in a MonkeyCache
 * barrel, so repeated reads skip the inner provider until an entry expires or ClearCache removes
 * it. Sending, BLE command lookup and quick-access state pass straight through uncached. The
 * quick-access lists read the cached lists, then filter by the inner provider's current state.
 */
using MonkeyCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Shared;
using TeltaVia.Extensions;
using TeltaVia.Models.Commands;
using TeltaVia.Services.Bluetooth;

namespace TeltaVia.Services.Control.CommandsProvider
{
    public class CachingCommandProvider : ICachingCommandProvider, ICommandProvider
    {
        /// <summary>
        /// Barrel keys for the two cached lists; ClearCache empties exactly these two.
        /// </summary>
        private const string CommandsKey = "Commands";
        private const string GroupCommandsKey = "GroupCommands";

        private readonly IBarrel _cache;
        private readonly ICommandProvider _commandProvider;

        public CachingCommandProvider(IBarrel cache, ICommandProvider commandProvider)
        {
            _cache = cache;
            _commandProvider = commandProvider;
        }

        public async Task<IEnumerable<GroupCommand>> GetGroupCommandsAsync(CancellationToken ct)
        {
            // Only a present, unexpired entry is served from the barrel; a missing or stale one
            // falls through to the inner provider.
            if (_cache.Exists(GroupCommandsKey) && !_cache.IsExpired(GroupCommandsKey))
            {
                return _cache.Get<IEnumerable<GroupCommand>>(GroupCommandsKey);
            }

            // ToList enumerates the inner result once, so the stored and returned values are one
            // materialized list rather than a lazy sequence.
            var commands = (await _commandProvider.GetGroupCommandsAsync(ct)).ToList();

            _cache.Add(GroupCommandsKey, commands);

            return commands;
        }

        public async Task<IEnumerable<Command>> GetCommandsAsync(CancellationToken ct)
        {
            // Same read-through pattern as the group list, under its own key.
            if(_cache.Exists(CommandsKey) && !_cache.IsExpired(CommandsKey))
            {
                return _cache.Get<IEnumerable<Command>>(CommandsKey);
            }

            var commands = (await _commandProvider.GetCommandsAsync(ct)).ToList();

            _cache.Add(CommandsKey, commands);

            return commands;
        }

        public Task<CommandStatus> SendCommandAsync(Command command, string ccodeValue, CancellationToken ct)
        {
            return _commandProvider.SendCommandAsync(command, ccodeValue, ct);
        }

        public CommandsEnum GetStarlineBleCommand(string commandId)
        {
            return _commandProvider.GetStarlineBleCommand(commandId);
        }

        public bool GetCommandQuickAccessState(Command command)
        {
            return _commandProvider.GetCommandQuickAccessState(command);
        }

        public void SetCommandQuickAccessState(Command command, bool value)
        {
            _commandProvider.SetCommandQuickAccessState(command, value);
        }

        public async Task<IEnumerable<Command>> GetQuickAccessedCommandsAsync(CancellationToken ct)
        {
            // The filter runs on each call instead of being cached, so a Set call shows on the
            // next read while the full list stays cached.
            return (await GetCommandsAsync(ct).ConfigureAwait(false))
                .Where(GetCommandQuickAccessState)
                .ToList();
        }

        public bool GetGroupCommandQuickAccessState(GroupCommand groupCommand)
        {
            return _commandProvider.GetGroupCommandQuickAccessState(groupCommand);
        }

        public void SetGroupCommandQuickAccessState(GroupCommand groupCommand, bool value)
        {
            _commandProvider.SetGroupCommandQuickAccessState(groupCommand, value);
        }

        public async Task<IEnumerable<GroupCommand>> GetQuickAccessedGroupCommandsAsync(CancellationToken ct)
        {
            return (await GetGroupCommandsAsync(ct).ConfigureAwait(false))
                .Where(GetGroupCommandQuickAccessState)
                .ToList();
        }

        public void ClearCache()
        {
            // Removes both lists so the next Get call refetches from the inner provider.
            _cache.Empty(new[] { CommandsKey, GroupCommandsKey });
        }
    }
}
