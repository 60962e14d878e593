/*
 * Rebuilds the device's app actions from the cached quick-access commands. UpdateAppActions loads
 * the commands, keeps the visible ones, maps each one through CreateAppAction and hands the list
 * to Xamarin.Essentials on the main thread. Platforms without app action support are ignored
 * silently; any other failure is logged and shown as a toast.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.Commands;
using TeltaVia.Services.Control.CommandsProvider;
using TeltaVia.Services.Logging;
using TeltaVia.Services.UserInteraction;
using Xamarin.Essentials;

namespace TeltaVia.Services.AppActions
{
    public class AppActionsService : IAppActionsService
    {
        private readonly ICachingCommandProvider _cachingCommandProvider;
        private readonly IToastPresenter _toastPresenter;
        private readonly ILog _log;

        public AppActionsService(ICachingCommandProvider cachingCommandProvider,
            IToastPresenter toastPresenter,
            ILog log)
        {
            _cachingCommandProvider = cachingCommandProvider;
            _toastPresenter = toastPresenter;
            _log = log;
        }

        public async Task UpdateAppActions(CancellationToken ct)
        {
            _log.Debug("Обновление App Shortcuts");

            try
            {
                var quickAccessedCommands = await _cachingCommandProvider.GetQuickAccessedCommandsAsync(ct);

                var appActions = quickAccessedCommands
                    .Where(command => command.Visible)
                    .Select(CreateAppAction)
                    .ToList();

                await MainThread.InvokeOnMainThreadAsync(() => { Xamarin.Essentials.AppActions.SetAsync(appActions); });
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (Exception e)
            {
                // FeatureNotSupportedException is caught above without a toast or log entry; only
                // other failures reach here.
                _toastPresenter.ShowToast("Ошибка при обновлении App Shortcuts");
                _log.Error("Ошибка при обновлении App Shortcuts", e);
            }
        }

        /// <summary>
        /// The command's TemplateId becomes the action id. The title falls back to Description when
        /// ShortTitle is null, empty or whitespace.
        /// </summary>
        private AppAction CreateAppAction(Command command)
            => new AppAction(command.TemplateId,
                !string.IsNullOrWhiteSpace(command.ShortTitle) ? command.ShortTitle : command.Description, icon: command.Icon
                );
    }
}
