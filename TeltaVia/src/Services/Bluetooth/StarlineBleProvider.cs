/*
 * Manages one BLE connection. ConnectAsync starts parallel connect attempts to devices the system
 * already knows. The adapter's DeviceConnected handler vets each connecting device by its services
 * and, when a target serial is set, by its model and number strings. The first device accepted is
 * stored in _connectedDevice, its state and control providers are set up, and the shared
 * cancellation source is cancelled to stop the other attempts. The providers report back through
 * NotifyStateChanged and NotifyCommandResult, which re-raise public events. A lost connection
 * triggers a reconnect while IsActive holds; DisconnectAsync clears IsActive first, so no
 * reconnect follows.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Services.Bluetooth.Logger;
using TeltaVia.Services.Bluetooth.Providers;
using TeltaVia.Services.Device;
using TeltaVia.Services.Storage.PermanentLocalSettings;
using Xamarin.Essentials;
using Buffer = System.Buffer;
using DeviceState = TeltaVia.Models.DeviceStates.DeviceState;

namespace TeltaVia.Services.Bluetooth
{
    public class StarlineBleProvider : IStarlineBleProvider, IDisposable
    {
        public StarlineBleProvider(IBleLogger logger, IPermanentLocalSettings permanentLocalSettings, IActiveDevice activeDevice)
        {
            _logger = logger;
            _permanentLocalSettings = permanentLocalSettings;
            _activeDevice = activeDevice;
            _cancellationTokenSource = new CancellationTokenSource();

            // The adapter and BLE objects come from the process-wide CrossBluetoothLE.Current, so
            // the handlers see events for every device the adapter handles and filter by device
            // themselves.
            _bluetoothLe = CrossBluetoothLE.Current;
            _bluetoothAdapter = CrossBluetoothLE.Current.Adapter;
            _bluetoothAdapter.DeviceConnected -= BluetoothAdapter_DeviceConnected;
            _bluetoothAdapter.DeviceConnected += BluetoothAdapter_DeviceConnected;
            _bluetoothLe.StateChanged -= BluetoothLE_StateChanged;
            _bluetoothLe.StateChanged += BluetoothLE_StateChanged;
            _bluetoothAdapter.DeviceConnectionLost -= BluetoothAdapter_DeviceConnectionLost;
            _bluetoothAdapter.DeviceConnectionLost += BluetoothAdapter_DeviceConnectionLost;
            _bluetoothAdapter.DeviceDisconnected -= BluetoothAdapter_DeviceDisconnected;
            _bluetoothAdapter.DeviceDisconnected += BluetoothAdapter_DeviceDisconnected;

            _stateProvider = new StateProvider(this);
            // ControlProvider keeps this reference to read IsSetupInProgress, IsAvailable and
            // IsConnected, and to report results through NotifyCommandResult.
            _controlProvider = new ControlProvider(this);
        }

        public void Dispose()
        {
            _bluetoothAdapter.DeviceConnected -= BluetoothAdapter_DeviceConnected;
            _bluetoothAdapter.DeviceConnectionLost -= BluetoothAdapter_DeviceConnectionLost;
            _bluetoothAdapter.DeviceDisconnected -= BluetoothAdapter_DeviceDisconnected;
        }

        public DeviceState DeviceState => _stateProvider?.State;
        public bool IsActive { get; private set; }
        /// <summary>
        /// True only while SetupConnection runs; ControlProvider discards every notification it
        /// receives while this is set.
        /// </summary>
        public bool IsSetupInProgress { get; private set; }

        internal void NotifyStateChanged(DeviceState state)
        {
            DeviceStateChanged?.Invoke(this, state);
        }

        internal void NotifyCommandResult(CommandResult commandResult)
        {
            CommandCompleted?.Invoke(this, commandResult);
        }

        private void BluetoothAdapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            // With _connectedDevice null the comparison is false, so the event is ignored.
            if (!e.Device.Equals(_connectedDevice))
            {
                return;
            }

            _logger.Log($"Связь с устройством {_connectedDevice.Name} разорвана");
            // Both providers drop their references before _connectedDevice is cleared, so
            // PostCommandAsync throws from here on.
            _stateProvider.Disconnect();
            _controlProvider.Disconnect();
            _connectedDevice = null;
            OnDeviceConnectedStateChanged?.Invoke(this, false);
        }

        private async void BluetoothAdapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {

            if (!e.Device.Equals(_connectedDevice))
            {
                return;
            }

            // Unlike the disconnected handler, _connectedDevice stays set here. Reconnection goes
            // through ConnectAsync, which reuses _targetSerialNumber.
            OnDeviceConnectedStateChanged?.Invoke(this, false);
            
            _logger.Log($"Связь с устройством {_connectedDevice.Name} потеряна");
 
            _stateProvider.Disconnect();
            _controlProvider.Disconnect();
            
            // IsActive is cleared only by DisconnectAsync, so a loss after a deliberate disconnect
            // ends here without reconnecting.
            if (!IsActive)
            {
                return;
            }
                
            try
            {
                // This runs in an async void handler, so failures must be caught here. Cancelling
                // the source aborts any connect attempts the failed call left pending.
                await ConnectAsync(_targetSerialNumber);
            }
            catch (Exception exception)
            {
                _logger.Log($"Ошибка при переподключении к устройству: {exception.Message}");
                _cancellationTokenSource?.Cancel();
            }
        }

        private void BluetoothLE_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            _logger.Log($"Состояние BT изменилось: {e.NewState}");
            // Only the On state counts as enabled; any other state raises false.
            BluetoothStateChanged?.Invoke(this, e.NewState == BluetoothState.On);
        }

        private async void BluetoothAdapter_DeviceConnected(object sender, DeviceEventArgs e)
        {
            _logger.Log($"Связь с устройством {e.Device.Name} установлена");

            try
            {
                // Runs once for each device the adapter connects, including every parallel attempt
                // from ConnectAsync, and each one is vetted on its own.
                var internalServices = await e.Device.GetServicesAsync();

                _logger.Log($"Сервисы устройства получены");

                // A device lacking either the app state service or the connection-marker service
                // is disconnected and not used.
                if (internalServices.All(x => x.Id != APP_STATE_SERVICE)
                    || internalServices.All(x => x.Id != CONNECTION_MARKER_SERVICE))
                {
                    await _bluetoothAdapter.DisconnectDeviceAsync(e.Device);
                    _logger.Log($"Не найдены необходимые сервисы на устройстве {e.Device.Name}");
                    return;
                }

                _logger.Log($"Устройство содержит необходимые сервисы");

                // An empty target serial accepts the first device that passes the service check.
                if (!string.IsNullOrEmpty(_targetSerialNumber))
                {
                    var deviceInfoService = internalServices.FirstOrDefault(x => x.Id == DEVICE_INFO_SERVICE);

                    // When the device info service is absent, the serial comparison is skipped and
                    // the device is accepted.
                    if (deviceInfoService != null)
                    {
                        var deviceNumberCharacteristic =
                            await deviceInfoService.GetCharacteristicAsync(DEVICE_NUMBER_CHARACTERISTICK);
                        _logger.Log($"Чтение номера устройства");
                        await deviceNumberCharacteristic.ReadAsync();

                        var deviceModelCharacteristic =
                            await deviceInfoService.GetCharacteristicAsync(DEVICE_MODEL_CHARACTERISTICK);
                        _logger.Log($"Чтение модели устройства");
                        await deviceModelCharacteristic.ReadAsync();

                        // The serial is the model and number joined by a space. For example, model
                        // "S96" and number "1234" give "S96 1234", which is compared
                        // case-insensitively with the requested serial.
                        var serialNumber =
                            $"{deviceModelCharacteristic.StringValue} {deviceNumberCharacteristic.StringValue}";

                        if (!string.Equals(_targetSerialNumber, serialNumber,
                            StringComparison.InvariantCultureIgnoreCase))
                        {
                            await _bluetoothAdapter.DisconnectDeviceAsync(e.Device);
                            _logger.Log(
                                $"Серийный номер устройства {e.Device.Name} ({serialNumber}) не соответствует запрошенному {_targetSerialNumber}");
                            return;
                        }
                    }

                    _logger.Log($"Серийный номер устройства совпадает");
                }

                // Set before SetupConnection because that method reads services from
                // _connectedDevice.
                _connectedDevice = e.Device;

                // SetupConnection catches its own errors, so a failed setup still leaves this
                // device stored and still reaches the cancellation below.
                await SetupConnection();
            }
            catch (Exception exception)
            {
                // An exception before the assignment leaves _connectedDevice unchanged, so the
                // check below does not cancel the other attempts.
                _logger.Log($"Ошибка при взаимодействии с устройством: {exception.Message}");
            }

            // Cancels the other parallel connect attempts once one device has been accepted.
            if (e.Device.Equals(_connectedDevice))
            {
                _cancellationTokenSource.Cancel();
            }
        }

        private async Task SetupConnection()
        {
            _logger.Log($"Установка соединения");
   
            try
            {
                // Set before any await so that notifications fired while characteristics are being
                // bound are discarded by ControlProvider.
                IsSetupInProgress = true;
                var service = await _connectedDevice.GetServiceAsync(APP_STATE_SERVICE);
       
                _logger.Log($"Инициализация провайдера состояния");
                // The state provider is set up first, then the control provider, both from the
                // same application state service.
                await _stateProvider.Setup(service);
                _logger.Log($"Инициализация провайдера управления");
                await _controlProvider.Setup(service);

                // Raised only after both providers finish; a failure in either skips it and is
                // only logged.
                OnDeviceConnectedStateChanged?.Invoke(this, true);
                _logger.Log($"Инициализация связи с устройством завершена");
            }
            catch (Exception ex)
            {
                _logger.Log($"Ошибка при инициализации соединения: {ex.Message}");
            }
            finally
            {
                // Cleared in finally so a failed setup does not leave ControlProvider discarding
                // notifications.
                IsSetupInProgress = false;
            }
        }

        /// <summary>
        /// Device accepted by DeviceConnected. It is null when none has been accepted or after a
        /// disconnect event, and every adapter handler compares incoming devices against it.
        /// </summary>
        private IDevice _connectedDevice;
        /// <summary>
        /// Serial requested by the last ConnectAsync call, reused when reconnecting after a lost
        /// connection.
        /// </summary>
        private string _targetSerialNumber;
        private readonly IBleLogger _logger;
        private readonly IPermanentLocalSettings _permanentLocalSettings;
        private readonly IActiveDevice _activeDevice;

        /// <summary>
        /// Replaced on each ConnectAsync. It is cancelled when a device is accepted, on
        /// DisconnectAsync and on a failed reconnect, which aborts pending ConnectToDeviceAsync
        /// calls made with its token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private readonly IBluetoothLE _bluetoothLe;
        private readonly IAdapter _bluetoothAdapter;
        private readonly StateProvider _stateProvider;
        private readonly ControlProvider _controlProvider;

        public bool IsReady
        {
            // Requires the adapter available and on, the stored BLE setting on for the active
            // device, and a live connection.
            get { return IsAvailable && IsBleEnabled && IsConnected; }
        }

        public bool IsAvailable
        {
            get { return (_bluetoothLe != null && _bluetoothLe.IsAvailable && _bluetoothLe.IsOn); }
        }

        public bool IsConnected
        {
            // Checks the live link state, so it turns false on a lost link even while
            // _connectedDevice is still set.
            get { return _connectedDevice != null && _connectedDevice.State == Plugin.BLE.Abstractions.DeviceState.Connected; }
        }

        public bool IsBleEnabled
        {
            get
            {
                // Stored per active device id with default false; a null active device passes a
                // null id.
                return _permanentLocalSettings.GetDeviceDependentProperty<bool>(this,
                    _activeDevice?.DeviceId, false);
            }
            set { _permanentLocalSettings.SetDeviceDependentProperty(this, _activeDevice?.DeviceId, value); }
        }

        public event EventHandler<DeviceState> DeviceStateChanged;
        public event EventHandler<bool> BluetoothStateChanged;
        public event EventHandler<bool> OnDeviceConnectedStateChanged;
        public event EventHandler<CommandResult> CommandCompleted;

        private static readonly Guid APP_INFO_SERVICE = Guid.Parse("0000D100-0000-1000-8000-00805f9b34fb");
        private static readonly Guid CONNECTION_MARKER_SERVICE = Guid.Parse("0000180F-0000-1000-8000-00805f9b34fb");

        private static readonly Guid DEVICE_INFO_SERVICE = Guid.Parse("0000180A-0000-1000-8000-00805f9b34fb");
        private static readonly Guid DEVICE_MODEL_CHARACTERISTICK = Guid.Parse("00002A24-0000-1000-8000-00805f9b34fb");
        private static readonly Guid DEVICE_NUMBER_CHARACTERISTICK = Guid.Parse("00002A25-0000-1000-8000-00805f9b34fb");

        private static readonly Guid APP_STATE_SERVICE = Guid.Parse("0000D120-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// The default empty serial disables the serial comparison in DeviceConnected.
        /// </summary>
        public async Task ConnectAsync(string serialNumber = "")
        {
            //disable active connection
            _logger.Log($"Начинаю установку связи");
            // An existing connection is dropped first. DisconnectAsync clears IsActive, which is
            // set again below.
            if (IsConnected)
            {
                await DisconnectAsync();
            }
            
            _targetSerialNumber = serialNumber;
            
            if (!IsAvailable)
            {
                throw new ApplicationException("Bluetooth не активирован или не доступен");
            }
            
            // Set before the registration check, so a registration failure still leaves IsActive
            // true.
            IsActive = true;
            
            if (!CheckDeviceRegistration())
            {
                throw new ApplicationException("Необходима регистрация устройства. Обратитесь в службу поддержки");
            }
            
            // Candidates are only devices already connected or paired at system level, filtered by
            // the app service ids; no scan is run.
            var connectedOrPairedStarlineDevices = GetSystemConnectedOrPairedDevices();
            // A fresh source is created because DeviceConnected or DisconnectAsync may have
            // cancelled the previous one.
            _cancellationTokenSource = new CancellationTokenSource();

            if (connectedOrPairedStarlineDevices.Any())
            {
                var tasks = new List<Task>();
                foreach (var device in connectedOrPairedStarlineDevices)
                {
                    // Devices not fully disconnected get no new attempt and are not counted in the
                    // log below.
                    if (device.State != Plugin.BLE.Abstractions.DeviceState.Disconnected)
                    {
                        continue;
                    }
                    
                    // Plugin.BLE ConnectParameters here turn auto-connect off and force the BLE
                    // transport; each attempt shares the same token.
                    tasks.Add(_bluetoothAdapter.ConnectToDeviceAsync(device, new ConnectParameters(false, true), _cancellationTokenSource.Token));
                }

                _logger.Log($"Найдено устройств: {tasks.Count}");

                try
                {
                    // Cancellation is expected once DeviceConnected accepts a device. Only
                    // cancellations with the source already cancelled are swallowed; other errors
                    // propagate to the caller.
                    await Task.WhenAll(tasks);
                }
                catch (OperationCanceledException) when (_cancellationTokenSource.IsCancellationRequested)
                {
                }

                _logger.Log("Опрос сопряжённых устройств закончен");
            }
            else
            {
                // With no candidates, Android reports missing registration, and other platforms
                // ask the user to check the phone's Bluetooth settings.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    throw new ApplicationException(
                        "Необходима регистрация устройства. Обратитесь в службу поддержки");
                }
                else
                {
                    throw new ApplicationException("Не удалось подключиться к устройству по BLE.\n"
                                                   + "Проверьте подключение к устройству в настройках телефона");
                }
            }
        }

        private bool CheckDeviceRegistration()
        {
            // iOS skips the check. Elsewhere, a system-known device with the exact hard-coded name
            // below must be present.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return true;
            }
            
            var connectedOrPairedSystemDevices = GetSystemConnectedOrPairedDevices();
            if (connectedOrPairedSystemDevices == null || !connectedOrPairedSystemDevices.Any())
            {
                return false;
            }
            
            //проверить на сопряжение по имеющему имени среди найденных
            return connectedOrPairedSystemDevices.Any(d => d.Name.Equals("StarLine S96"));
        }

        public async Task DisconnectAsync()
        {
            // Cleared first so the connection-lost handler does not reconnect after this call.
            IsActive = false;
            _cancellationTokenSource.Cancel();
            if (_connectedDevice != null)
            {
                _logger.Log($"Разрываю связь с текущим устройством {_connectedDevice.Name}");
                // _connectedDevice is not cleared here; the DeviceDisconnected handler does that
                // when the adapter reports the disconnect.
                await _bluetoothAdapter.DisconnectDeviceAsync(_connectedDevice);
            }
        }
        
        private IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices()
        {
            // Asks the system for known devices matching the state, info and connection-marker
            // service ids.
            return _bluetoothAdapter.GetSystemConnectedOrPairedDevices(new[]{ APP_STATE_SERVICE , APP_INFO_SERVICE, CONNECTION_MARKER_SERVICE});
        }
        
        public async Task<bool> PostCommandAsync(CommandsEnum command, CancellationToken ct)
        {
            // Throws ApplicationException from ControlProvider when no connection is set up.
            return await _controlProvider.PostCommand(command, ct);
        }
    }
}
