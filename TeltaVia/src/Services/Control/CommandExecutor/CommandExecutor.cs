/*
 * Carries out one user command over the transport the caller chose: a phone call, an SMS composed
 * on the device, or a request sent through the command provider. ExecuteAsync first gathers what
 * that transport needs, which is the ccode when the command requires one (the stored value first,
 * otherwise a routed prompt) and the active device's phone number for SMS and Call, and then
 * dispatches. Exceptions raised while the method runs, including cancellation, are caught and
 * turned into false. True reports that the dialer, the SMS composer or the provider call was
 * started without error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Extensions;
using TeltaVia.Models;
using TeltaVia.Services.CCode;
using TeltaVia.Services.Control.CommandsProvider;
using TeltaVia.Services.Device;
using TeltaVia.Services.Navigation.Router;
using TeltaVia.ViewModels.Commands;
using Xamarin.Essentials;
using TeltaVia.Api.Methods;

namespace TeltaVia.Services.Control.CommandExecutor
{
    public class CommandExecutor : ICommandExecutor
    {
        private readonly IActiveDevice _activeDevice;
        private readonly ICcodeService _cсodeStorage;
        private readonly IRouter _router;
        private readonly ICommandProvider _commandProvider;

        public CommandExecutor(
            IActiveDevice activeDevice,
            ICcodeService cсodeStorage,
            IRouter router,
            ICommandProvider commandProvider)
        {
            _activeDevice = activeDevice;
            _cсodeStorage = cсodeStorage;
            _router = router;
            _commandProvider = commandProvider;
        }

        /// <summary>
        /// Reads the active device's phone number synchronously; ExecuteAsync gives up on null, but
        /// an empty string is passed on.
        /// </summary>
        private string GetPhoneNumberAsync()
        {
            var phone = _activeDevice.PhoneNumber;
            return phone;
        }

        /// <summary>
        /// Prefers the locally stored ccode; only when that is null or empty does it route to the
        /// ccode page and await the string the page returns, which may itself be null or blank and
        /// is checked by the caller.
        /// </summary>
        private async Task<string> GetCCodeAsync(CancellationToken ct)
        {
            var localStoredCcode = await _cсodeStorage.GetCcodeAsync();
            if (!String.IsNullOrEmpty(localStoredCcode))
                return localStoredCcode;

            var providedCcode = await _router.RouteAsync<string>(Routes.CCode(true, false), ct);
            return providedCcode;
        }

        public async Task<bool> ExecuteAsync(CommandViewModel command, CommandTransport transport, CancellationToken ct)
        {
            try
            {
                // None means no usable field was found for the command, so nothing is attempted.
                if (transport == CommandTransport.None)
                    return false;

                // Stays empty when no ccode is required, so the SMS placeholder is then replaced
                // with nothing.
                var ccode = "";

                // Запрос и проверка ccode
                if (command.IsCCodeRequired)
                {
                    ccode = await GetCCodeAsync(ct);
                    if (string.IsNullOrWhiteSpace(ccode))
                        return false;
                }
                // Запрос и проверка телефонного номера
                var phone = default(string);
                // Only the phone-based transports need the number; Internet commands are sent for
                // the active device by the provider.
                if (transport == CommandTransport.SMS ||
                    transport == CommandTransport.Call)
                {
                    phone = GetPhoneNumberAsync();
                    if (phone == null)
                        return false;
                }
                switch (transport)
                {
                    case CommandTransport.Call:
                        try
                        {
                            // Only the {phone} placeholder is filled here; a call string never
                            // receives the ccode.
                            var phoneBody = command.Call.Replace("{phone}", phone.ToSmsPhoneNumber());
                            // The dialer opens on the main thread and is awaited, so exceptions
                            // thrown inside the lambda are caught by this try.
                            await MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                PhoneDialer.Open(phoneBody);
                            });
                            return true;
                        }
                        catch (ArgumentNullException) { }
                        catch (FeatureNotSupportedException) { }
                        catch (Exception) { }
                        return false;
                    case CommandTransport.SMS:
                        try
                        {
                            // Example: SmsBody "{ccode} 5" with ccode "1234" gives "1234 5"; when
                            // no ccode is required it gives " 5".
                            var smsBody = command.SmsBody.Replace("{ccode}", ccode);
                            
                            var message = new SmsMessage(smsBody, new[] { phone.ToSmsPhoneNumber() });
                            // BeginInvokeOnMainThread only schedules the lambda, so the composer
                            // is not awaited and errors thrown inside it do not reach these
                            // catches; true is returned as soon as the work is queued.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Sms.ComposeAsync(message);
                            });
                            return true;
                        }
                        catch (FeatureNotSupportedException) { }
                        catch (Exception) { }
                        return false;
                    case CommandTransport.Internet:
                        // The CommandStatus returned by the provider is not inspected; reaching
                        // the next line means the request completed without throwing, while a
                        // cancelled token or an API error ends in the outer catch.
                        await _commandProvider.SendCommandAsync(command.FromViewModel(), ccode, ct).ConfigureAwait(false);

                        return true;
                }

            }
            catch (Exception) { }
            // Reached after any caught exception and for any transport the switch does not match.
            return false;
        }

    }
}
