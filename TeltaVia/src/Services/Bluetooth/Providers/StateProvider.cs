/*
 * Subscribes to a device's state characteristic and feeds each notification through the package
 * handlers into one DeviceState. Setup must run before any updates arrive. Each value change is
 * decoded in UpdateState, and the updated State is then reported to the owning
 * StarlineBleProvider. Disconnect stops the event subscription, while State keeps its last values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Services.Bluetooth.Handlers;

namespace TeltaVia.Services.Bluetooth.Providers
{
    public class StateProvider
    {
        private static readonly byte[] INITIAL_PACKAGE = { 0xF0 };
        private static readonly Guid APP_STATE_CHARACTERISTIC = Guid.Parse("0000d501-0000-1000-8000-00805f9b34fb");
        private readonly StarlineBleProvider starlineBleProvider;
        private ICharacteristic stateCharacteristic;
        /// <summary>
        /// Every handler mutates this single instance, and the same reference is passed on each
        /// notification.
        /// </summary>
        public DeviceState State { get; } = new DeviceState();

        public List<IBlePackageHandler> handlers =
            new List<IBlePackageHandler>();

        public StateProvider(StarlineBleProvider starlineBleProvider)
        {
            handlers.Add(new StatePackageHandler());
            handlers.Add(new TelemetryPackageHandler());
            handlers.Add(new PositionPackageHandler());
            this.starlineBleProvider = starlineBleProvider;
        }

        public void UpdateState(byte[] bytes)
        {
            // Every matching handler runs. The three built-in handlers check different first
            // bytes, so at most one of them handles a given package.
            foreach (var packageHandler in handlers.Where(handler =>
                handler.IsApropriate(bytes)))
            {
                packageHandler.Handle(bytes, State);
            }
        }

        internal async Task Setup(IService service)
        {
            // The event handler is attached before the initial write and StartUpdatesAsync, so the
            // first notification is not missed.
            stateCharacteristic = await service.GetCharacteristicAsync(APP_STATE_CHARACTERISTIC);
            stateCharacteristic.ValueUpdated += StateCharacteristicValueUpdated;
            await stateCharacteristic.WriteAsync(INITIAL_PACKAGE);
            await stateCharacteristic.StartUpdatesAsync();
        }

        private void StateCharacteristicValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            UpdateState(e.Characteristic.Value);
            starlineBleProvider.NotifyStateChanged(State);
        }

        public void Disconnect()
        {
            if (stateCharacteristic != null)
            {
                stateCharacteristic.ValueUpdated -= StateCharacteristicValueUpdated;
            }

            stateCharacteristic = null;
        }
    }
}
