/*
 * Sends one command over Bluetooth LE and waits up to ten seconds for the provider to report the
 * outcome. The provider's CommandCompleted event, subscribed in the constructor, stores the result
 * in _commandResult and cancels _cts. That cancellation ends the wait in ExecuteAsync early and
 * makes it return the reported success flag. If no event arrives within the window, the wait
 * finishes normally and the method logs a timeout and returns false. Both fields hold the state of
 * one command at a time, and each call that passes the readiness checks resets them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Services.Bluetooth;
using TeltaVia.Services.Bluetooth.Logger;

namespace TeltaVia.Services.Control.CommandExecutor
{
    public class StarlineBleCommandExecutor : IStarlineBleCommandExecutor
    {
        private readonly IStarlineBleProvider _starlineBleProvider;
        private readonly IBleLogger _bleLogger;

        /// <summary>
        /// 10 * 1000 = 10 000 ms, used both for the send window and for the overall wait.
        /// </summary>
        private const int WaitForCommandResultInMilliseconds = 10 * 1000;

        private CommandResult _commandResult;
        private CancellationTokenSource _cts;

        public StarlineBleCommandExecutor(IStarlineBleProvider starlineBleProvider, IBleLogger bleLogger)
        {
            _starlineBleProvider = starlineBleProvider;
            _bleLogger = bleLogger;
            _starlineBleProvider.CommandCompleted += StarlineBleProviderOnCommandCompleted;
        }

        /// <summary>
        /// Can fire while no ExecuteAsync is waiting; the null-conditional covers the case where no
        /// source has been created yet.
        /// </summary>
        private void StarlineBleProviderOnCommandCompleted(object sender, CommandResult e)
        {
            _bleLogger.Log(e.IsSuccess ? $"Команда {e.Command} успешно выполнена" : $"Команда {e.Command} не выполнена. Код ошибки {e.EventResult}");
            _commandResult = e;
            _cts?.Cancel();
        }

        /// <summary>
        /// Turns a false result from the provider into an InvalidOperationException, so a failed
        /// send is reported by exception.
        /// </summary>
        private async Task PostBleCommand(CommandsEnum command, CancellationToken ct)
        {
            if (await _starlineBleProvider.PostCommandAsync(command, ct))
            {
                _bleLogger.Log("Команда отправлена");
            }
            else
            {
                _bleLogger.Log("Команда не отправлена");
                throw new InvalidOperationException();
            }
        }

        public async Task<bool> ExecuteAsync(CommandsEnum bleCommand)
        {
            _bleLogger.Log("Отправка команды");
            if (_starlineBleProvider == null)
            {
                _bleLogger.Log("BLE провайдер не создан");
                return false;
            }
            if (!_starlineBleProvider.IsReady)
            {
                _bleLogger.Log("BLE провайдер не готов для взаимодействия");
                return false;
            }
            // Cleared before the new source is created, so a result left over from an earlier
            // command cannot be returned for this one.
            _commandResult = null;
            _cts = new CancellationTokenSource();
            CancellationToken ct = _cts.Token;
            try
            {
                // Completes when the send finishes or when the first ten-second delay ends,
                // whichever comes first.
                Task taskCommand = Task.WhenAny(
                    PostBleCommand(bleCommand, ct), 
                    Task.Delay(WaitForCommandResultInMilliseconds, ct));
                // The second delay holds the whole wait at about ten seconds even if the send
                // finishes quickly. Only cancellation of ct by the event handler cuts it short,
                // and awaiting the cancelled delay then throws TaskCanceledException.
                await Task.WhenAll(taskCommand, Task.Delay(WaitForCommandResultInMilliseconds, ct)).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch(TaskCanceledException)
            {
                // The completion event cancelled the wait, so its stored result decides the
                // outcome; a missing result counts as failure.
                return _commandResult?.IsSuccess ?? false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Exception)
            {
                _bleLogger.Log("BLE провайдер не создан");
                return false;
            }
            // Reaching this line means the full window passed without a completion event.
            _bleLogger.Log($"При отправке команды {bleCommand} превышен лимит ожидания в {WaitForCommandResultInMilliseconds} миллисекунд");
            return false;
        }
    }
}
