/*
 * Chooses how a command is sent by checking which of its fields are filled: SmsFormat means SMS,
 * Call means a phone call, and Id means the Internet. There are two fixed priority orders, SMS
 * first and Internet first. SelectTransport picks one of them from the click type and from the
 * persisted setting combined with App.IsProviderMagicSystems. SelectNoInternetTransport never
 * returns Internet, and None is returned whenever none of the fields checked is set.
 */
using TeltaVia.Helpers;
using TeltaVia.Models;
using TeltaVia.ViewModels.Commands;

namespace TeltaVia.Services.Control.CommandExecutor
{
    public class CommandTransportSelector : ICommandTransportSelector
    {
        /// <summary>
        /// Persisted in preferences and defaults to true. It takes effect only together with
        /// App.IsProviderMagicSystems.
        /// </summary>
        public bool IsLongSMSShortInternet
        {
            get
                => PreferencesHelper.GetProperty<bool>(nameof(IsLongSMSShortInternet), true);

            set
            {
                PreferencesHelper.SetProperty(nameof(IsLongSMSShortInternet), value);
            }
        }

        /// <summary>
        /// SMS, then Call, then Internet; the first non-empty field wins.
        /// </summary>
        private CommandTransport GetSmsPriorTransport(CommandViewModel command)
        {
            if (!string.IsNullOrEmpty(command.SmsFormat))
                return CommandTransport.SMS;
            if (!string.IsNullOrEmpty(command.Call))
                return CommandTransport.Call;
            if (!string.IsNullOrEmpty(command.Id))
                return CommandTransport.Internet;
            return CommandTransport.None;
        }

        /// <summary>
        /// Internet, then SMS, then Call; the first non-empty field wins.
        /// </summary>
        private CommandTransport GetInternetPriorTransport(CommandViewModel command)
        {
            if (!string.IsNullOrEmpty(command.Id))
                return CommandTransport.Internet;
            if (!string.IsNullOrEmpty(command.SmsFormat))
                return CommandTransport.SMS;
            if (!string.IsNullOrEmpty(command.Call))
                return CommandTransport.Call;
            return CommandTransport.None;
        }

        /// <summary>
        /// Example: a command with both SmsFormat and Id set gives Internet on a short click and
        /// SMS on a long click when the setting and the provider flag are both true. In every other
        /// case the short click gives SMS and the long click gives Internet.
        /// </summary>
        public CommandTransport SelectTransport(CommandViewModel command, bool isLongClick)
        {
            if (IsLongSMSShortInternet && App.IsProviderMagicSystems)
            {
                if (!isLongClick)
                    return GetInternetPriorTransport(command);
                else
                    return GetSmsPriorTransport(command);
            }
            else
            {
                if (!isLongClick)
                    return GetSmsPriorTransport(command);
                else
                    return GetInternetPriorTransport(command);
            }
        }

        /// <summary>
        /// Follows the SMS-first order but drops the Id fallback, so a command that has only an Id
        /// yields None.
        /// </summary>
        public CommandTransport SelectNoInternetTransport(CommandViewModel command)
        {
            if (!string.IsNullOrEmpty(command.SmsFormat))
                return CommandTransport.SMS;
            if (!string.IsNullOrEmpty(command.Call))
                return CommandTransport.Call;
            return CommandTransport.None;
        }
    }
}
