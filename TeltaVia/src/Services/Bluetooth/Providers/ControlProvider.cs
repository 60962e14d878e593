/*
 * Sends one-byte commands to the device over a control characteristic and turns the device's
 * notifications into CommandResult values for the owning provider. Setup must run first: it binds
 * the characteristic from the given service, subscribes to its updates, writes the init byte and
 * starts notifications. Disconnect unbinds it, and PostCommand throws from then on. Notifications
 * of at least three bytes that arrive outside setup are parsed and passed to NotifyCommandResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace TeltaVia.Services.Bluetooth.Providers
{
    public class ControlProvider
    {
        private const int COMMAND_TYPE_INDEX = 0x00;
        private const int COMMAND_RESULT_INDEX = 0x01;
        private const int COMMAND_EVENT_INDEX = 0x02;

        private const int COMMAND_SUCCESS = 0x00;

        static readonly Guid APP_CONTROL_CHARACTERISTIC = Guid.Parse("0000d502-0000-1000-8000-00805f9b34fb");
        static readonly byte[] INITIAL_PACKAGE = {0xF0};

        private ICharacteristic controlCharacteristic;

        private readonly StarlineBleProvider starlineBleProvider;


        public ControlProvider(StarlineBleProvider starlineBleProvider)
        {
            this.starlineBleProvider = starlineBleProvider;
        }
        
        public async Task Setup(IService applicationService)
        {
            controlCharacteristic = await applicationService.GetCharacteristicAsync(APP_CONTROL_CHARACTERISTIC);
            controlCharacteristic.ValueUpdated += ControlCharacteristicValueUpdated;

            // The init byte is written before updates start; later notifications whose first byte
            // equals it are ignored by the handler.
            await controlCharacteristic.WriteAsync(INITIAL_PACKAGE);
            await controlCharacteristic.StartUpdatesAsync();
        }

        void ControlCharacteristicValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            try
            {
                // While the owner runs setup, every notification is dropped: those of two bytes or
                // more here, and null or shorter ones by the next check.
                if (starlineBleProvider.IsSetupInProgress && e.Characteristic.Value?.Length >= 2)
                {
                    return;
                }

                // Three bytes are needed because indices 0 to 2 are read.
                if (e.Characteristic.Value is null || e.Characteristic.Value.Length <= COMMAND_EVENT_INDEX)
                {
                    return;
                }

                if (e.Characteristic.Value[COMMAND_TYPE_INDEX] == INITIAL_PACKAGE[0])
                {
                    // Произошел сброс.
                    return;
                }

                var commandResult = HandleCommand(e.Characteristic.Value);
                starlineBleProvider.NotifyCommandResult(commandResult);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Layout is [command, status, event], and status 0 means success. For example, {0x05,
        /// 0x00, 0x01} gives command 5, IsSuccess true and EventResult 1. Bytes past index 2 are
        /// ignored.
        /// </summary>
        private CommandResult HandleCommand(byte[] bytes)
        {
            bool isSuccess = bytes[COMMAND_RESULT_INDEX] == COMMAND_SUCCESS;
               
            var commandResult = new CommandResult(
                command:(CommandsEnum)bytes[COMMAND_TYPE_INDEX],
                isSuccess: isSuccess,
                eventResult: bytes[COMMAND_EVENT_INDEX]);
                
            return commandResult;
        }

        public async Task<bool> PostCommand(CommandsEnum command, CancellationToken cancellationToken)
        {
            // Refuses to write unless Setup has bound the characteristic and the owner reports
            // Bluetooth available and a device connected.
            if (!starlineBleProvider.IsAvailable || controlCharacteristic == null || !starlineBleProvider.IsConnected)
                throw new ApplicationException("Необходимо установить соединение");
 
            // The command's enum value goes out as a single byte, so only its low eight bits are
            // sent; the returned bool is the write result.
            return await controlCharacteristic.WriteAsync(new byte[] { (byte)command }, cancellationToken);
        }

        public void Disconnect()
        {
            if (controlCharacteristic != null)
            {
                controlCharacteristic.ValueUpdated -= ControlCharacteristicValueUpdated;
            }

            // Cleared so PostCommand refuses to write until Setup runs again.
            controlCharacteristic = null;
        }
    }
}
