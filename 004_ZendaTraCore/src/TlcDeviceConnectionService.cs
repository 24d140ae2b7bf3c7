/*
 * Manages gas-level sensors reached over Bluetooth LE. It scans advertisements and keeps two
 * lists: devices that are in pairing mode and devices already paired. It also runs connect, read
 * and write sequences to configure, update and measure a device. Pairing is recorded only as a
 * Base64 password kept in secure user preferences under the device Guid, and that password becomes
 * the RC4 key that encrypts configuration writes and decrypts measurement and advertisement data.
 * Public operations run on the thread pool, connect, find a GATT service, do ordered
 * characteristic reads and writes, and disconnect on success and on failure. Configuration
 * attempts are retried a fixed number of times, and each outcome is reported to the tracking
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MvvmCross.Platform;
using QuasaDex.Bluetooth.Core;
using QuasaDex.Data.Core;
using QuasaDex.Misc.Core;
using QuasaDex.Security.Core;
using QuasaDex.Security.Core.SecureStorage;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    /// <summary>
    /// One instance serves both scan modes. Its mutable state is guarded by the three lock objects,
    /// and wherever two are held together, _isScanningLock is taken first and the list lock second.
    /// </summary>
    public class TlcDeviceConnectionService : ITlcDeviceConnectionService
    {
        private const string MvxTagTrace = "TlcDeviceConnectionService";

        /// <summary>
        /// Decides which failure event HandleRetryException reports when the last attempt fails:
        /// the event for adding a level control, or the event for saving a configuration.
        /// </summary>
        private enum RetryExceptionType
        {
            InitialConfiguration,
            UpdatingOfConfiguration
        }

        private readonly IBluetoothImplementation _bluetooth;
        private readonly IRc4EncryptionServiceFactoryService _encryptionFactoryService;
        private readonly INMSecureUserPreferencesService _nMSecureUserPreferencesService;
        private readonly IBottlesInfoDataService _bottlesInfoDataService;
        private readonly ITrackingService _trackingService;

        /// <summary>
        /// Device names must be 1 to 12 characters from ASCII letters, digits, space and hyphen.
        /// For example, "Van-2" passes, while "Caravan Grill 1" (15 characters) and "Küche" fail.
        /// Every allowed character is one UTF-8 byte, so a valid name always fits the 12-byte
        /// buffer written in SetDeviceName.
        /// </summary>
        private readonly Regex NameRegex = new Regex("^[A-Za-z0-9 -]{1,12}$");
        /// <summary>
        /// This is the total number of attempts, not the number of extra retries. With 3, the loops
        /// run attempts 0, 1 and 2, and a failure on attempt 2 is rethrown to the caller.
        /// </summary>
        private readonly int MaxNumberOfConfigurationTries = 3;

        /// <summary>
        /// Holds devices seen advertising pairing mode that have no stored password. It is guarded
        /// by _unpairedDevicesLock and cleared each time unpaired scanning starts.
        /// </summary>
        private readonly IList<UnpairedTlcDevice> _unpairedDevices = new List<UnpairedTlcDevice>();
        /// <summary>
        /// Holds paired devices built from decrypted advertisement data. It is guarded by
        /// _pairedDevicesLock and cleared each time paired scanning starts.
        /// </summary>
        private readonly IList<PairedTlcDevice> _pairedDevices = new List<PairedTlcDevice>();

        private readonly object _unpairedDevicesLock = new object();
        private readonly object _pairedDevicesLock = new object();
        /// <summary>
        /// Guards the two scanning flags and the adapter subscription. The adapter callbacks hold
        /// it for their whole run, so a start or stop call waits until any callback already running
        /// has finished.
        /// </summary>
        private readonly object _isScanningLock = new object();

        /// <summary>
        /// Both flags share one adapter subscription and one scan. Handlers are attached and the
        /// scan started only when the first mode turns on. They are detached and the scan stopped
        /// only when the last mode turns off.
        /// </summary>
        private bool _isScanningForUnpairedDevices;
        private bool _isScanningForPairedDevices;

        /// <summary>
        /// Only stores the dependencies; nothing is subscribed and no scan starts until one of the
        /// Start methods is called.
        /// </summary>
        public TlcDeviceConnectionService(IBluetoothImplementation bluetooth, IRc4EncryptionServiceFactoryService encryptionFactoryService, INMSecureUserPreferencesService nMSecureUserPreferencesService, IBottlesInfoDataService bottlesInfoDataService, ITrackingService trackingService)
        {
            _bluetooth = bluetooth;
            _encryptionFactoryService = encryptionFactoryService;
            _nMSecureUserPreferencesService = nMSecureUserPreferencesService;
            _bottlesInfoDataService = bottlesInfoDataService;
            _trackingService = trackingService;
        }

        /// <summary>
        /// These events are raised from inside the adapter callbacks, on the adapter's thread,
        /// while this service's locks are held.
        /// </summary>
        public event EventHandler<UnpairedTlcDeviceEventArgs> UnpairedTlcDeviceDetected;
        public event EventHandler<UnpairedTlcDeviceEventArgs> UnpairedTlcDeviceDisappeared;
        public event EventHandler<PairedTlcDeviceEventArgs> PairedTlcDeviceDetected;
        public event EventHandler<PairedTlcDeviceEventArgs> PairedTlcDeviceDisappeared;

        /// <summary>
        /// A second call while unpaired scanning is already on returns at once and leaves the list
        /// untouched. If paired scanning is already running, only the list is cleared and the flag
        /// set, because the handlers and the scan already exist. Starting them again would attach
        /// each handler a second time.
        /// </summary>
        public void StartScanningForUnpairedTlcDevices()
        {
            lock (_isScanningLock)
            {
                if (_isScanningForUnpairedDevices)
                {
                    return;
                }

                lock (_unpairedDevicesLock)
                {
                    _unpairedDevices.Clear();
                }

                _isScanningForUnpairedDevices = true;

                if (!_isScanningForPairedDevices)
                {
                    _bluetooth.Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                    _bluetooth.Adapter.DeviceDisappeared += Adapter_DeviceDisappeared;
                    _bluetooth.Adapter.DeviceUpdated += Adapter_DeviceUpdated;
					// Only devices accepted by IsTlcDevice reach the three handlers attached
					// above.
					_bluetooth.Adapter.StartScanningForDevices(IsTlcDevice, false);
                }
            }
        }

        /// <summary>
        /// Mirrors the start method: the adapter keeps running while paired scanning still needs
        /// it, and the flag is cleared last, still under the lock. The unpaired list is not cleared
        /// here, so GetUnpairedTlcDevices keeps returning the last known devices after scanning
        /// stops.
        /// </summary>
        public void StopScanningForUnpairedTlcDevices()
        {
            lock (_isScanningLock)
            {
                if (!_isScanningForUnpairedDevices)
                {
                    return;
                }

                if (!_isScanningForPairedDevices)
                {
                    _bluetooth.Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                    _bluetooth.Adapter.DeviceDisappeared -= Adapter_DeviceDisappeared;
                    _bluetooth.Adapter.DeviceUpdated -= Adapter_DeviceUpdated;
                    _bluetooth.Adapter.StopScan();
                }

                _isScanningForUnpairedDevices = false;
            }
        }

        /// <summary>
        /// Follows the same shared-subscription rule as unpaired scanning. Because the paired list
        /// is cleared, each paired device is reported again when its next advertisement arrives.
        /// </summary>
        public void StartScanningForPairedTlcDevices()
        {
            lock (_isScanningLock)
            {
                if (_isScanningForPairedDevices)
                {
                    return;
                }

                lock (_pairedDevicesLock)
                {
                    _pairedDevices.Clear();
                }

                _isScanningForPairedDevices = true;

                if (!_isScanningForUnpairedDevices)
                {
                    _bluetooth.Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                    _bluetooth.Adapter.DeviceDisappeared += Adapter_DeviceDisappeared;
                    _bluetooth.Adapter.DeviceUpdated += Adapter_DeviceUpdated;
					_bluetooth.Adapter.StartScanningForDevices(IsTlcDevice, false);
                }
            }
        }

        public void StopScanningForPairedTlcDevices()
        {
            lock (_isScanningLock)
            {
                if (!_isScanningForPairedDevices)
                {
                    return;
                }

                if (!_isScanningForUnpairedDevices)
                {
                    _bluetooth.Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                    _bluetooth.Adapter.DeviceDisappeared -= Adapter_DeviceDisappeared;
                    _bluetooth.Adapter.DeviceUpdated -= Adapter_DeviceUpdated;
                    _bluetooth.Adapter.StopScan();
                }

                _isScanningForPairedDevices = false;
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so a caller can enumerate it while callbacks keep
        /// adding and removing entries.
        /// </summary>
        public IList<UnpairedTlcDevice> GetUnpairedTlcDevices()
        {
            lock (_unpairedDevicesLock)
            {
                return new List<UnpairedTlcDevice>(_unpairedDevices);
            }
        }

        /// <summary>
        /// Returns a snapshot copy for the same reason as GetUnpairedTlcDevices.
        /// </summary>
        public IList<PairedTlcDevice> GetPairedTlcDevices()
        {
            lock (_pairedDevicesLock)
            {
                return new List<PairedTlcDevice>(_pairedDevices);
            }
        }

        /// <summary>
        /// Rejects a device with no stored password before any Bluetooth work is done. It then
        /// validates name, weight, level and gas type, builds the custom bottle definition and runs
        /// the retrying update. Everything runs inside Task.Run, so validation exceptions surface
        /// through the returned task rather than being thrown synchronously.
        /// </summary>
        public async Task<PairedTlcDevice> UpdatePairedTlcDeviceInformationWithCustomBottleDefinition(Guid deviceId, string deviceName, GasType gasType, int bottleWeightInGram, int gasLevelInPercent)
        {
            return await Task.Run(async () =>
            {
                if (!IsDevicePaired(deviceId))
                {
                    throw new TlcDeviceException("Trying to update information of an unpaired device");
                }

                MakeSureUserInputIsValid(deviceName, bottleWeightInGram, gasLevelInPercent, gasType);

                var bottleDefinition = GetBottleDefinitionForCustomBottle(gasType, bottleWeightInGram, gasLevelInPercent);
                return await UpdateDeviceWithBottle(deviceId, deviceName, bottleDefinition).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Only the name is checked here. The bottle type number is passed straight to the bottles
        /// database lookup without a range check.
        /// </summary>
        public async Task<PairedTlcDevice> UpdatePairedTlcDeviceInformationWithPredefinedBottleDefinition(Guid deviceId, string deviceName, int bottleType)
        {
            return await Task.Run(async () =>
            {
                if (!IsDevicePaired(deviceId))
                {
                    throw new TlcDeviceException("Trying to update information of an unpaired device");
                }

                MakeSureDeviceNameIsValid(deviceName);

                var bottleDefinition = GetBottleDefinitionForPredefinedBottle(bottleType);
                return await UpdateDeviceWithBottle(deviceId, deviceName, bottleDefinition).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// This is the initial pairing path for a custom bottle, so there is no paired check:
        /// ConfigureDeviceWithBottle reads and stores the password itself. The device must already
        /// be among the adapter's discovered devices, or the connection step throws.
        /// </summary>
        public async Task<PairedTlcDevice> ConfigureUnpairedTlcDeviceWithCustomBottleDefinition(Guid deviceId, string deviceName, GasType gasType, int bottleWeightInGram, int gasLevelInPercent)
        {
            return await Task.Run(async () =>
            {
                MakeSureUserInputIsValid(deviceName, bottleWeightInGram, gasLevelInPercent, gasType);

                var bottleDefinition = GetBottleDefinitionForCustomBottle(gasType, bottleWeightInGram, gasLevelInPercent);
                return await ConfigureDeviceWithBottle(deviceId, deviceName, bottleDefinition).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Works like the custom variant, except that gas type, weight and all curves come from the
        /// predefined bottle entry.
        /// </summary>
        public async Task<PairedTlcDevice> ConfigureUnpairedTlcDeviceWithPredefinedBottleDefinition(Guid deviceId, string deviceName, int bottleType)
        {
            return await Task.Run(async () =>
            {
                MakeSureDeviceNameIsValid(deviceName);

                var bottleDefinition = GetBottleDefinitionForPredefinedBottle(bottleType);
                return await ConfigureDeviceWithBottle(deviceId, deviceName, bottleDefinition).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Unpairing only deletes the stored password; nothing is written to the device.
        /// IsDevicePaired then returns false, so the device appears in the unpaired list again once
        /// it advertises pairing mode.
        /// </summary>
        public void UnpairPairedTlcDevice(Guid deviceId)
        {
            _nMSecureUserPreferencesService.Remove(deviceId.ToString());
        }

        /// <summary>
        /// Runs a full measurement cycle: connect, key RC4 from the stored password, write 3 and
        /// then 2 to the store characteristic, read and decrypt the measurement, then disconnect.
        /// For a device that was never paired, the stored string is null and
        /// Convert.FromBase64String throws; the catch then disconnects and rethrows. A connection
        /// failure happens before the try, so no disconnect is attempted for it.
        /// </summary>
        public async Task<MeasurementData> InitializeMeasurement(Guid deviceId)
        {
            return await Task.Run(async () =>
            {
                var device = await ConnectToDevice(deviceId).ConfigureAwait(false);
                try
                {
                    var password = GetPasswordFromSecureUserPreferences(device);

                    var rc4EncryptionService = _encryptionFactoryService.CreateIRc4EncryptionService();
                    InitializeEncryption(password, rc4EncryptionService);

                    var miretoService = await GetMiretoI1Service(device).ConfigureAwait(false);
                    await InitializeMeasurement(miretoService).ConfigureAwait(false);
                    await TriggerMeasurement(miretoService).ConfigureAwait(false);
                    var measurementData = await GetMeasurementData(miretoService, rc4EncryptionService).ConfigureAwait(false);

                    DisconnectFromDevice(device);
                    return measurementData;
                }
                catch (Exception)
                {
                    DisconnectFromDevice(device);
                    throw;
                }
            });
        }

        /// <summary>
        /// Works like InitializeMeasurement but writes only the byte 2, and checks the token after
        /// each Bluetooth step. The first check runs before connecting, so a token that is already
        /// cancelled costs no connection.
        /// </summary>
        public async Task<MeasurementData> TriggerMeasurement(Guid deviceId, System.Threading.CancellationToken cancellationToken)
        {
            return await Task.Run(async () =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                var device = await ConnectToDevice(deviceId).ConfigureAwait(false);
                try
                {
                    // Each check disconnects before throwing. The filter on the catch below
                    // therefore lets OperationCanceledException pass without a second disconnect.
                    DisconnectAndThrowIfCancellationRequested(cancellationToken, device);

                    var password = GetPasswordFromSecureUserPreferences(device);
                    var rc4EncryptionService = _encryptionFactoryService.CreateIRc4EncryptionService();
                    InitializeEncryption(password, rc4EncryptionService);

                    var miretoService = await GetMiretoI1Service(device).ConfigureAwait(false);
                    DisconnectAndThrowIfCancellationRequested(cancellationToken, device);

                    await TriggerMeasurement(miretoService).ConfigureAwait(false);
                    DisconnectAndThrowIfCancellationRequested(cancellationToken, device);

                    var measurementData = await GetMeasurementData(miretoService, rc4EncryptionService).ConfigureAwait(false);
                    DisconnectAndThrowIfCancellationRequested(cancellationToken, device);

                    DisconnectFromDevice(device);
                    return measurementData;
                }
                catch (Exception ex) when (!(ex is System.OperationCanceledException))
                {
                    // A cancellation has already disconnected.
                    DisconnectFromDevice(device);
                    throw;
                }
            });
        }

        /// <summary>
        /// Reads only the serial number and system id from the Device Information service, with no
        /// password and no encryption, so it also works for unpaired devices. This is the one path
        /// that awaits the disconnect before returning.
        /// </summary>
        public async Task<SerialNumberAndSystemId> GetSerialNumberAndSystemId(Guid deviceId)
        {
            return await Task.Run(async () =>
            {
                var device = await ConnectToDevice(deviceId).ConfigureAwait(false);
                try
                {
                    var deviceInformationService = await GetDeviceInformationService(device).ConfigureAwait(false);

                    var serialNumber = await GetSerialNumber(deviceInformationService).ConfigureAwait(false);
                    var systemId = await GetSystemId(deviceInformationService).ConfigureAwait(false);
                    await DisconnectFromDeviceAsync(device);
                    return new SerialNumberAndSystemId(serialNumber, systemId);
                }
                catch (Exception)
                {
                    DisconnectFromDevice(device);
                    throw;
                }
            });
        }

        /// <summary>
        /// Throws OperationCanceledException carrying the token, so a caller awaiting the task sees
        /// it as cancelled, not as faulted.
        /// </summary>
        private void DisconnectAndThrowIfCancellationRequested(System.Threading.CancellationToken cancellationToken, IDevice device)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                DisconnectFromDevice(device);
                throw new System.OperationCanceledException(cancellationToken);
            }
        }

        /// <summary>
        /// Writes the single byte 3 to the store characteristic. The same characteristic receives 2
        /// in TriggerMeasurement and 1 in SaveDataPersistently, so the byte value alone selects the
        /// action.
        /// </summary>
        private async Task InitializeMeasurement(IService service)
        {
            var storeNvCharacteristic = await service.GetCharacteristicAsync(TlcConstants.StoreNvCharacteristicGuid).ConfigureAwait(false);
            await storeNvCharacteristic.WriteAsync(new byte[] { 3 });
        }

        /// <summary>
        /// Writes the single byte 2 to the store characteristic. Both measurement paths read
        /// GetMeasurementData right after this write.
        /// </summary>
        private async Task TriggerMeasurement(IService service)
        {
            var storeNvCharacteristic = await service.GetCharacteristicAsync(TlcConstants.StoreNvCharacteristicGuid).ConfigureAwait(false);
            await storeNvCharacteristic.WriteAsync(new byte[] { 2 });
        }

        /// <summary>
        /// Runs the pairing flow until it succeeds or MaxNumberOfConfigurationTries attempts have
        /// failed. Each attempt connects from scratch, reads device information, then reads,
        /// validates and stores the device password, so from that point the device counts as
        /// paired. It then keys a new RC4 service, writes the name, bottle data and curves, reads
        /// one measurement and builds the PairedTlcDevice. Only NMException leads to another
        /// attempt; any other exception leaves the loop at once.
        /// </summary>
        private async Task<PairedTlcDevice> ConfigureDeviceWithBottle(Guid deviceId, string deviceName, BottleDefinition bottleDefinition)
        {
            int numberOfFailedRetries = 0;

            while (numberOfFailedRetries < MaxNumberOfConfigurationTries)
            {
                IDevice device = null;
                DeviceInformation deviceInformation = null;

                try
                {
                    device = await ConnectToDevice(deviceId).ConfigureAwait(false);

                    var deviceInformationService = await GetDeviceInformationService(device).ConfigureAwait(false);
                    deviceInformation = await GetDeviceInformation(deviceInformationService).ConfigureAwait(false);

                    var miretoService = await this.GetMiretoI1Service(device).ConfigureAwait(false);
                    var password = await this.GetPassword(miretoService).ConfigureAwait(false);
                    PasswordUtils.ValidatePassword(password);
                    // The password is saved before any encrypted write. If a later step throws
                    // NMException, the catch removes it again, so a failed attempt does not leave
                    // the device marked as paired.
                    SavePasswordInSecureUserPreferences(device, password);

                    var rc4EncryptionService = _encryptionFactoryService.CreateIRc4EncryptionService();
                    InitializeEncryption(password, rc4EncryptionService);

                    await SetDeviceInformation(miretoService, deviceName, bottleDefinition, rc4EncryptionService).ConfigureAwait(false);

                    // Reading a measurement after the writes gives the returned device current gas
                    // level, battery and temperature values.
                    var measurementData = await GetMeasurementData(miretoService, rc4EncryptionService).ConfigureAwait(false);

                    DisconnectFromDevice(device);

                    // The failure count is reported as it stands: success on the first attempt
                    // reports 0, and success on the third reports 2.
                    _trackingService.TrackAddingLevelControlSuccessful(deviceInformation, numberOfFailedRetries);

                    return CreatePairedTlcDevice(deviceId, deviceName, device.Rssi, measurementData, bottleDefinition.BottleType, deviceInformation, bottleDefinition.DbVersion, bottleDefinition.BottleWeightInGram);
                }
                catch (NMException ex)
                {
                    // device is still null when ConnectToDevice threw, so there is no stored entry
                    // to remove and nothing to disconnect.
                    if (device != null)
                    {
                        RemovePasswordFromSecureUserPreferences(device);
                    }

                    // Disconnects. On the last attempt it also reports the failure and rethrows;
                    // on earlier attempts control falls through to the next attempt.
                    HandleRetryExceptionWhenInitiallyConfiguring(device, deviceInformation, numberOfFailedRetries, ex);
                }

                device = null;
                deviceInformation = null;

                numberOfFailedRetries++;
            }

            throw new NMException("Could not configure device");
        }

        /// <summary>
        /// Runs the update flow for an already paired device with the same retry rules as
        /// ConfigureDeviceWithBottle. The password comes from secure preferences instead of the
        /// device, and a failure leaves that stored password in place, so the device stays paired.
        /// </summary>
        private async Task<PairedTlcDevice> UpdateDeviceWithBottle(Guid deviceId, string deviceName, BottleDefinition bottleDefinition)
        {
            int numberOfFailedRetries = 0;

            while (numberOfFailedRetries < MaxNumberOfConfigurationTries)
            {
                IDevice device = null;
                DeviceInformation deviceInformation = null;

                try
                {
                    device = await ConnectToDevice(deviceId).ConfigureAwait(false);

                    var deviceInformationService = await GetDeviceInformationService(device).ConfigureAwait(false);
                    deviceInformation = await GetDeviceInformation(deviceInformationService).ConfigureAwait(false);

                    // If the entry was removed after the paired check, FromBase64String receives
                    // null and throws ArgumentNullException. That is not an NMException, so it
                    // leaves the loop without another attempt.
                    var password = GetPasswordFromSecureUserPreferences(device);
                    var rc4EncryptionService = _encryptionFactoryService.CreateIRc4EncryptionService();
                    InitializeEncryption(password, rc4EncryptionService);

                    var miretoService = await GetMiretoI1Service(device).ConfigureAwait(false);
                    await SetDeviceInformation(miretoService, deviceName, bottleDefinition, rc4EncryptionService).ConfigureAwait(false);

                    var measurementData = await GetMeasurementData(miretoService, rc4EncryptionService).ConfigureAwait(false);

                    DisconnectFromDevice(device);

                    _trackingService.TrackSavingConfigSuccessful(deviceInformation, numberOfFailedRetries);

                    return CreatePairedTlcDevice(deviceId, deviceName, device.Rssi, measurementData, bottleDefinition.BottleType, deviceInformation, bottleDefinition.DbVersion, bottleDefinition.BottleWeightInGram);
                }
                catch (NMException ex)
                {
                    HandleRetryExceptionWhenUpdatingConfiguration(device, deviceInformation, numberOfFailedRetries, ex);
                }

                device = null;
                deviceInformation = null;

                numberOfFailedRetries++;
            }

            throw new NMException("Could not update device configuration");
        }

        /// <summary>
        /// This wrapper and the next fix the RetryExceptionType, so each flow reports its own
        /// tracking event.
        /// </summary>
        private void HandleRetryExceptionWhenInitiallyConfiguring(IDevice device, DeviceInformation deviceInformation, int currentTry, NMException ex)
        {
            HandleRetryException(RetryExceptionType.InitialConfiguration, device, deviceInformation, currentTry, ex);
        }

        private void HandleRetryExceptionWhenUpdatingConfiguration(IDevice device, DeviceInformation deviceInformation, int currentTry, NMException ex)
        {
            HandleRetryException(RetryExceptionType.UpdatingOfConfiguration, device, deviceInformation, currentTry, ex);
        }

        /// <summary>
        /// currentTry is zero-based. With 3 tries, failures at 0 and 1 only disconnect and return.
        /// At 2, 2 + 1 == 3, so the matching failure is tracked with the total count and the same
        /// exception is rethrown out of the loop. deviceInformation is null when the failure
        /// happened before it was read.
        /// </summary>
        private void HandleRetryException(RetryExceptionType retryExceptionType, IDevice device, DeviceInformation deviceInformation, int currentTry, NMException ex)
        {
            if (device != null)
            {
                DisconnectFromDevice(device);
            }

            if (currentTry + 1 == MaxNumberOfConfigurationTries)
            {
                switch (retryExceptionType)
                {
                    case RetryExceptionType.InitialConfiguration:
                        _trackingService.TrackAddingLevelControlFailed(deviceInformation, MaxNumberOfConfigurationTries);
                        break;
                    case RetryExceptionType.UpdatingOfConfiguration:
                        _trackingService.TrackSavingConfigFailed(deviceInformation, MaxNumberOfConfigurationTries);
                        break;
                }

                throw ex;
            }
        }

        /// <summary>
        /// Loads the database row for the bottle type number and converts it into the byte curves
        /// the device expects. It then stamps the definition with the current database version,
        /// which is later written into the bottle type characteristic.
        /// </summary>
        private BottleDefinition GetBottleDefinitionForPredefinedBottle(int bottleType)
        {
            var bottleTypes = _bottlesInfoDataService.GetBottleTypesByBottleType(bottleType);
            var bottleDefinition = CreateBottleDefinitionFromBottleTypes(bottleTypes);
            int databaseVersion = GetDatabaseVersion();
            bottleDefinition.DbVersion = databaseVersion;

            return bottleDefinition;
        }

        /// <summary>
        /// A custom bottle reuses the curves of a predefined bottle. Propane maps to bottle type 1
        /// with gas byte 1, and anything else maps to bottle type 2 with gas byte 0 (after
        /// validation that can only be Butane). The user's weight and fill level then replace the
        /// database values.
        /// </summary>
        private BottleDefinition GetBottleDefinitionForCustomBottle(GasType gasType, int bottleWeightInGram, int gasLevelInPercent)
        {
            int bottleType;
            int gasTypeAsInt;
            if (gasType == GasType.Propane)
            {
                bottleType = 1;
                gasTypeAsInt = 1;
            }
            else
            {
                bottleType = 2;
                gasTypeAsInt = 0;
            }

            var bottleDefinition = GetBottleDefinitionForPredefinedBottle(bottleType);
            bottleDefinition.GasType = gasTypeAsInt;
            bottleDefinition.BottleWeightInGram = bottleWeightInGram;
            bottleDefinition.GasLevelInPercent = gasLevelInPercent;
            return bottleDefinition;
        }

        /// <summary>
        /// Falls back to 1 only when the version string is not a number: "7" gives 7, and "v7"
        /// gives 1. Other parse failures propagate, such as null or a value above 65535. The
        /// version is later cast to one byte, so 300 would be sent as 44.
        /// </summary>
        private int GetDatabaseVersion()
        {
            int version = 1;

            try
            {
                version = UInt16.Parse(_bottlesInfoDataService.GetDBVersion());
            }
            catch (FormatException)
            {
                // Ignore, version will remain 1
            }

            return version;
        }

        /// <summary>
        /// Packs height and volume as ten unsigned 16-bit values, low byte first, into 20-byte
        /// arrays. For example, a height of 300 (0x012C) at position 1 lands as 0x2C, 0x01 at
        /// offsets 2 and 3. Velocity and density are ten single bytes each, so only the low 8 bits
        /// of those values survive.
        /// </summary>
        private BottleDefinition CreateBottleDefinitionFromBottleTypes(BottleTypes bottleTypes)
        {
            byte[] heightCharacteristicCurve = new byte[20];
            byte[] volumeCharacteristicCurve = new byte[20];

            for (byte i = 0; i < 10; i++)
            {
                // The cast to UInt16 keeps only the low 16 bits, so a database value above 65535
                // wraps around.
                var height = BitConverter.GetBytes((UInt16)bottleTypes.GetHeightForPosition(i));
                var volume = BitConverter.GetBytes((UInt16)bottleTypes.GetVolumeForPosition(i));

                // BitConverter follows the machine's byte order, so the bytes are swapped on
                // big-endian platforms to keep a little-endian layout on the wire.
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(height);
                    Array.Reverse(volume);
                }

                Array.Copy(height, 0, heightCharacteristicCurve, i * 2, 2);
                Array.Copy(volume, 0, volumeCharacteristicCurve, i * 2, 2);
            }

            var velocityCharacteristicCurve = new byte[]{
                (byte)bottleTypes.Velocity_1,
                (byte)bottleTypes.Velocity_2,
                (byte)bottleTypes.Velocity_3,
                (byte)bottleTypes.Velocity_4,
                (byte)bottleTypes.Velocity_5,
                (byte)bottleTypes.Velocity_6,
                (byte)bottleTypes.Velocity_7,
                (byte)bottleTypes.Velocity_8,
                (byte)bottleTypes.Velocity_9,
                (byte)bottleTypes.Velocity_10
            };

            var densityCharacteristicCurve = new byte[]{
                (byte)bottleTypes.Density_1,
                (byte)bottleTypes.Density_2,
                (byte)bottleTypes.Density_3,
                (byte)bottleTypes.Density_4,
                (byte)bottleTypes.Density_5,
                (byte)bottleTypes.Density_6,
                (byte)bottleTypes.Density_7,
                (byte)bottleTypes.Density_8,
                (byte)bottleTypes.Density_9,
                (byte)bottleTypes.Density_10
            };

            return new BottleDefinition(bottleTypes.BottleType,
                bottleTypes.BottleWeight,
                27,
                0,
                0,
                heightCharacteristicCurve,
                volumeCharacteristicCurve,
                velocityCharacteristicCurve,
                densityCharacteristicCurve
            );
        }

        /// <summary>
        /// Weight must be 100 to 65000 grams in steps of 100: 11000 passes, while 11050 and 50
        /// fail. This keeps weight / 100 within 1 to 650, which fits the 16-bit field sent to the
        /// device. Level must be 1 to 100 percent. Gas type must be one of the two named values,
        /// which also rejects numbers cast to GasType.
        /// </summary>
        private void MakeSureUserInputIsValid(string name, int bottleWeightInGram, int gasLevel, GasType gasType)
        {
            MakeSureDeviceNameIsValid(name);

            if (!(bottleWeightInGram >= 100 && bottleWeightInGram <= 65000 && bottleWeightInGram % 100 == 0))
            {
                throw new TlcValueException("Invalid bottle weight");
            }

            if (!(gasLevel >= 1 && gasLevel <= 100))
            {
                throw new TlcValueException("Invalid gas level");
            }

            if (gasType != GasType.Butane && gasType != GasType.Propane)
            {
                throw new TlcValueException("Invalid gas type");
            }
        }

        /// <summary>
        /// Regex.IsMatch throws ArgumentNullException for a null name, so a null name never reaches
        /// the device write.
        /// </summary>
        private void MakeSureDeviceNameIsValid(string name)
        {
            if (!NameRegex.IsMatch(name))
            {
                throw new TlcValueException("Invalid device name");
            }
        }

        /// <summary>
        /// The device must already be known to the adapter from a scan. The lookup runs before the
        /// try, so its exception is not wrapped. Adapter connection errors become
        /// TlcConnectionException, with the original as the inner exception.
        /// </summary>
        private async Task<IDevice> ConnectToDevice(Guid deviceId)
        {
            var device = GetBluetoothDeviceForId(deviceId);

            try
            {
                await _bluetooth.Adapter.ConnectToDeviceAsync(device);
                Mvx.TaggedTrace(MvxTagTrace, "Connected");

                return device;
            }
            catch (DeviceConnectionException ex)
            {
                Mvx.TaggedTrace(MvxTagTrace, "Connection failed: {0}", ex.Message);
                throw new TlcConnectionException("Could not connect to device", ex);
            }
        }

        /// <summary>
        /// Starts the adapter's disconnect and returns without awaiting its task, so the caller
        /// continues while the link closes. DisconnectFromDeviceAsync is the awaited form.
        /// </summary>
        private void DisconnectFromDevice(IDevice device)
        {
            _bluetooth.Adapter.DisconnectDeviceAsync(device);
        }

        private async Task DisconnectFromDeviceAsync(IDevice device)
        {
            await _bluetooth.Adapter.DisconnectDeviceAsync(device);
        }

        private void OnUnpairedTlcDeviceDetected(UnpairedTlcDeviceEventArgs args)
        {
			// The handler is copied to a local first, so an unsubscribe on another thread between
			// the null check and the call cannot cause a NullReferenceException.
			var handler = this.UnpairedTlcDeviceDetected;
			if (handler != null)
				handler(this, args);
        }

        private void OnUnpairedTlcDeviceDisappeared(UnpairedTlcDeviceEventArgs args)
        {
			var handler = this.UnpairedTlcDeviceDisappeared;
			if (handler != null)
				handler(this, args);
        }

        private void OnPairedTlcDeviceDetected(PairedTlcDeviceEventArgs args)
        {
			var handler = this.PairedTlcDeviceDetected;
			if (handler != null)
				handler(this, args);
        }

        private void OnPairedTlcDeviceDisappeared(PairedTlcDeviceEventArgs args)
        {
			var handler = this.PairedTlcDeviceDisappeared;
			if (handler != null)
				handler(this, args);
		}

        /// <summary>
        /// Discovery and update share one handler path, so a device that is already listed is
        /// refreshed rather than added twice.
        /// </summary>
        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            Mvx.TaggedTrace(MvxTagTrace, "BLE device has been discovered: {0}", e.Device.Name);
            HandledDiscoveredOrUpdatedDevice(sender, e);
        }

        /// <summary>
        /// Removes the device from each list whose scan is active and raises the matching
        /// Disappeared event. Nothing is raised for a device that was never listed. If the same id
        /// appears more than once, the last matching entry is the one removed.
        /// </summary>
        private void Adapter_DeviceDisappeared(object sender, DeviceEventArgs e)
        {
            Mvx.TaggedTrace(MvxTagTrace, "BLE device has disappeared: {0}", e.Device.Name);

            lock (_isScanningLock)
            {
                if (_isScanningForUnpairedDevices)
                {
                    UnpairedTlcDevice correspondingOldUnpairedDevice = null;
                    foreach (UnpairedTlcDevice unpairedDevice in _unpairedDevices)
                    {
                        if (unpairedDevice.Id.Equals(e.Device.Id))
                        {
                            correspondingOldUnpairedDevice = unpairedDevice;
                        }
                    }

                    if (correspondingOldUnpairedDevice != null)
                    {
                        lock (_unpairedDevicesLock)
                        {
                            _unpairedDevices.Remove(correspondingOldUnpairedDevice);
                        }

                        var unpairedArgs = new UnpairedTlcDeviceEventArgs(correspondingOldUnpairedDevice);
                        OnUnpairedTlcDeviceDisappeared(unpairedArgs);
                    }
                }

                if (_isScanningForPairedDevices)
                {
                    PairedTlcDevice correspondingOldPairedDevice = null;
                    foreach (PairedTlcDevice pairedDevice in _pairedDevices)
                    {
                        if (pairedDevice.Id.Equals(e.Device.Id))
                        {
                            correspondingOldPairedDevice = pairedDevice;
                        }
                    }

                    if (correspondingOldPairedDevice != null)
                    {
                        lock (_pairedDevicesLock)
                        {
                            _pairedDevices.Remove(correspondingOldPairedDevice);
                        }

                        var pairedArgs = new PairedTlcDeviceEventArgs(correspondingOldPairedDevice);
                        OnPairedTlcDeviceDisappeared(pairedArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Updates go through the same path as discovery, because pairing mode and measurement
        /// values change in the advertisement data after the first sighting.
        /// </summary>
        void Adapter_DeviceUpdated(object sender, DeviceEventArgs e)
        {
            HandledDiscoveredOrUpdatedDevice(sender, e);
        }

        /// <summary>
        /// Runs the unpaired and paired branches under the scanning lock. A device can enter only
        /// one of them, since the two branches test IsDevicePaired in opposite ways.
        /// </summary>
        private void HandledDiscoveredOrUpdatedDevice(object sender, DeviceEventArgs e)
        {
            lock (_isScanningLock)
            {
                if (_isScanningForUnpairedDevices && !IsDevicePaired(e.Device.Id))
                {
                    var name = GetDeviceName(e.Device);
                    var newUnpairedDevice = new UnpairedTlcDevice(e.Device.Id, name);

                    lock (_unpairedDevicesLock)
                    {
                        bool wasDetectedBefore = false;
                        int indexOfOldUnpairedDevice = 0;
                        UnpairedTlcDevice oldUnpairedDevice = null;
                        for (indexOfOldUnpairedDevice = 0; indexOfOldUnpairedDevice < _unpairedDevices.Count; indexOfOldUnpairedDevice++)
                        {
                            if (_unpairedDevices[indexOfOldUnpairedDevice].Id == newUnpairedDevice.Id)
                            {
                                wasDetectedBefore = true;
                                oldUnpairedDevice = _unpairedDevices[indexOfOldUnpairedDevice];
                                break;
                            }
                        }

                        // A listed device that has left pairing mode is dropped and reported as
                        // disappeared. A listed device still in pairing mode is replaced with a
                        // fresh entry and reported as detected again, so subscribers get an event
                        // for every qualifying advertisement.
                        if (wasDetectedBefore)
                        {
                            if (IsReadyForPairing(e.Device))
                            {
                                _unpairedDevices[indexOfOldUnpairedDevice] = newUnpairedDevice;

                                var eventArgs = new UnpairedTlcDeviceEventArgs(newUnpairedDevice);
                                OnUnpairedTlcDeviceDetected(eventArgs);
                            }
                            else
                            {
                                _unpairedDevices.Remove(oldUnpairedDevice);

                                var eventArgs = new UnpairedTlcDeviceEventArgs(oldUnpairedDevice);
                                OnUnpairedTlcDeviceDisappeared(eventArgs);
                            }
                        }
                        else if (IsReadyForPairing(e.Device))
                        {
                            _unpairedDevices.Add(newUnpairedDevice);

                            var eventArgs = new UnpairedTlcDeviceEventArgs(newUnpairedDevice);
                            OnUnpairedTlcDeviceDetected(eventArgs);
                        }
                    }
                }

                if (_isScanningForPairedDevices && IsDevicePaired(e.Device.Id))
                {
                    // The advertisement payload is decrypted with this device's own stored
                    // password, so each paired device uses its own key.
                    var password = GetPasswordFromSecureUserPreferences(e.Device);

                    try
                    {
                        var manufacturerSpecificData = GetManufacturerSpecificData(e.Device, password);
                        var newPairedDevice = CreatePairedTlcDevice(e.Device, manufacturerSpecificData);

                        lock (_pairedDevicesLock)
                        {
                            bool wasDetectedBefore = false;
                            int indexOfOldPairedDevice = 0;
                            for (indexOfOldPairedDevice = 0; indexOfOldPairedDevice < _pairedDevices.Count; indexOfOldPairedDevice++)
                            {
                                if (_pairedDevices[indexOfOldPairedDevice].Id == newPairedDevice.Id)
                                {
                                    wasDetectedBefore = true;
                                    break;
                                }
                            }

                            if (wasDetectedBefore)
                            {
                                _pairedDevices[indexOfOldPairedDevice] = newPairedDevice;
                            }
                            else
                            {
                                _pairedDevices.Add(newPairedDevice);
                            }
                        }

                        // Rssi can be null, in which case GetValueOrDefault reports 0. Every
                        // accepted advertisement is tracked, not only the first one.
                        _trackingService.TrackLevelControlMeasure(newPairedDevice, manufacturerSpecificData.MeasureLimit, manufacturerSpecificData.MeasurementQuality, manufacturerSpecificData.RemainingLifeInTenthOfADay, e.Device.Rssi.GetValueOrDefault());

                        var eventArgs = new PairedTlcDeviceEventArgs(newPairedDevice);
                        OnPairedTlcDeviceDetected(eventArgs);
                    }
                    catch (TlcDeviceException ex)
                    {
                        // Only TlcDeviceException is logged and swallowed, for example when the
                        // advertisement carries no manufacturer data. The device is then left out
                        // for this advertisement, and later ones are tried again.
                        Mvx.TaggedTrace(MvxTagTrace, "Could not create paired device: {0}", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// A device counts as paired when secure preferences hold any string under its Guid text;
        /// the stored value itself is not checked here.
        /// </summary>
        private bool IsDevicePaired(Guid deviceId)
        {
            return _nMSecureUserPreferencesService.GetString(deviceId.ToString()) != null;
        }

        /// <summary>
        /// Creates a new RC4 service for each advertisement and passes it, with the raw password,
        /// to Decrypt, so no service instance is shared between advertisements.
        /// </summary>
        private ManufacturerSpecificData GetManufacturerSpecificData(IDevice device, byte[] password)
        {
            var manufacturerSpecificData = device.GetManufacturerSpecificData();

            if (manufacturerSpecificData == null)
            {
                throw new TlcDeviceException("Could not find valid manufacturer specific data");
            }

            var rc4EncryptionService = _encryptionFactoryService.CreateIRc4EncryptionService();
            manufacturerSpecificData.Decrypt(rc4EncryptionService, password);
            return manufacturerSpecificData;
        }

        /// <summary>
        /// Builds a device from an advertisement. A MeasurementQuality of 3 maps to Good, and every
        /// other value maps to Undefined. The timestamp is the current UTC time, and firmware,
        /// hardware and database fields are not filled in by this overload.
        /// </summary>
        private PairedTlcDevice CreatePairedTlcDevice(IDevice device, ManufacturerSpecificData manufacturerSpecificData)
        {
            var name = GetDeviceName(device);
            var signalStrength = GetSignalStrengthFromRssi(device.Rssi);

            var measurementQuality = MeasurementQuality.Undefined;
            if (manufacturerSpecificData.MeasurementQuality == 3)
            {
                measurementQuality = MeasurementQuality.Good;
            }

            return new PairedTlcDevice
            (
                device.Id,
                name,
                manufacturerSpecificData.GasLevelInPercent,
                manufacturerSpecificData.GasLevelInGram,
                manufacturerSpecificData.BatteryLevel,
                manufacturerSpecificData.Temperature,
                manufacturerSpecificData.BottleType,
                measurementQuality,
                signalStrength,
                System.DateTime.UtcNow,
                0
            );
        }

        /// <summary>
        /// Builds a device after a connected configuration. It combines the measurement just read
        /// with firmware, hardware, serial number and system id, plus the database version and
        /// bottle weight from the definition that was written.
        /// </summary>
        private PairedTlcDevice CreatePairedTlcDevice(Guid deviceId, string deviceName, int? rssi, MeasurementData measurementData, int bottleType, DeviceInformation deviceInformation, int databaseVersion, int bottleWeightInGram)
        {
            var signalStrength = GetSignalStrengthFromRssi(rssi);

            return new PairedTlcDevice
            (
                deviceId,
                deviceName,
                measurementData.GasLevelInPercent,
                measurementData.GasLevelInGram,
                measurementData.BatteryLevel,
                measurementData.Temperature,
                bottleType,
                measurementData.MeasurementQuality,
                signalStrength,
                System.DateTime.UtcNow,
                deviceInformation.FirmwareVersion,
                deviceInformation.HardwareVersion,
                databaseVersion,
                bottleWeightInGram,
                deviceInformation.SerialNumber,
                deviceInformation.SystemId
            );
        }

        /// <summary>
        /// The thresholds are strict: -39 is Great, -40 and -55 are Good, -60 and -79 are Medium,
        /// and -80 and below are Low. A missing RSSI is treated as Medium.
        /// </summary>
        private SignalStrength GetSignalStrengthFromRssi(int? rssi)
        {
            if (rssi.HasValue)
            {
                if (rssi.Value > -40)
                {
                    return SignalStrength.Great;
                }

                if (rssi.Value > -60)
                {
                    return SignalStrength.Good;
                }

                if (rssi.Value > -80)
                {
                    return SignalStrength.Medium;
                }

                return SignalStrength.Low;
            }

            return SignalStrength.Medium;
        }

        /// <summary>
        /// Returns the first discovered service whose Id matches the constant. Service discovery
        /// errors become TlcServiceException with the cause attached.
        /// </summary>
        private async Task<IService> GetMiretoI1Service(IDevice device)
        {
            Mvx.TaggedTrace(MvxTagTrace, "GetMiretoI1Service");
            try
            {
                var services = await device.GetServicesAsync();
                foreach (IService service in services)
                {
                    if (service.Id.Equals(TlcConstants.MiretoI1ServiceGuid))
                    {
                        return service;
                    }
                }

                throw new TlcServiceException("Could not find MiretoI1Service");
            }
            catch (ServiceDiscoveryException ex)
            {
                Mvx.TaggedTrace(MvxTagTrace, "Error getting MiretoI1Service: {0}", ex.Message);
                throw new TlcServiceException("Could not get MiretoI1Service", ex);
            }
        }

        /// <summary>
        /// Uses the same lookup for the Device Information service, which serves both the pairing
        /// flows and GetSerialNumberAndSystemId.
        /// </summary>
        private async Task<IService> GetDeviceInformationService(IDevice device)
        {
            try
            {
                var services = await device.GetServicesAsync();
                foreach (IService service in services)
                {
                    if (service.Id.Equals(TlcConstants.DeviceInformationServiceGuid))
                    {
                        return service;
                    }
                }

                throw new TlcServiceException("Could not find DeviceInformationService");
            }
            catch (ServiceDiscoveryException ex)
            {
                Mvx.TaggedTrace(MvxTagTrace, "Error getting DeviceInformationService: {0}", ex.Message);
                throw new TlcServiceException("Could not get DeviceInformationService", ex);
            }
        }

        /// <summary>
        /// Reads the password raw from the device. Only the initial configuration does this; every
        /// later operation uses the stored copy.
        /// </summary>
        private async Task<byte[]> GetPassword(IService service)
        {
            Mvx.TaggedTrace(MvxTagTrace, "GetPassword");
            var passwordCharacteristic = await service.GetCharacteristicAsync(TlcConstants.PasswordCharacteristicGuid);

            if (passwordCharacteristic != null)
            {
                try
                {
                    var password = await passwordCharacteristic.ReadAsync();

                    return password;
                }
                catch (CharacteristicReadException ex)
                {
                    throw new TlcCharacteristicException("Could not read data from characteristic", ex);
                }
            }

            throw new TlcCharacteristicException("Could not find password characteristic");
        }

        /// <summary>
        /// The raw bytes are parsed first and then decrypted in place with the RC4 service passed
        /// in, so that service must already have been keyed by InitializeEncryption.
        /// </summary>
        private async Task<MeasurementData> GetMeasurementData(IService service, IRc4EncryptionService rc4EncryptionService)
        {
            var measurementCharacteristic = await service.GetCharacteristicAsync(TlcConstants.MeasurementDataCharacteristicGuid);
            if (measurementCharacteristic != null)
            {
                try
                {
                    var data = await measurementCharacteristic.ReadAsync();
                    var measurementData = new MeasurementData(data);
                    measurementData.Decrypt(rc4EncryptionService);

                    return measurementData;
                }
                catch (CharacteristicReadException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error reading measurement data: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not read data from measurement characteristic", ex);
                }
            }

            throw new TlcCharacteristicException("Could not find measurement data characteristic");
        }

        /// <summary>
        /// Makes four reads in sequence. A missing or unreadable characteristic aborts the whole
        /// call with TlcCharacteristicException.
        /// </summary>
        private async Task<DeviceInformation> GetDeviceInformation(IService deviceInformationService)
        {
            var firmwareVersion = await GetFirmwareVersion(deviceInformationService).ConfigureAwait(false);
            var hardwareVersion = await GetHardwareVersion(deviceInformationService).ConfigureAwait(false);
            var serialNumber = await GetSerialNumber(deviceInformationService).ConfigureAwait(false);
            var systemId = await GetSystemId(deviceInformationService).ConfigureAwait(false);

            return new DeviceInformation(firmwareVersion, hardwareVersion, serialNumber, systemId);
        }

        /// <summary>
        /// The firmware, hardware and serial number readers all decode the full payload as UTF-8
        /// text, without trimming.
        /// </summary>
        private async Task<string> GetFirmwareVersion(IService deviceInformationService)
        {
            var firmwareVersionCharacteristic = await deviceInformationService.GetCharacteristicAsync(TlcConstants.FirmwareVersionCharacteristicGuid);

            if (firmwareVersionCharacteristic != null)
            {
                try
                {
                    var data = await firmwareVersionCharacteristic.ReadAsync();
                    var name = Encoding.UTF8.GetString(data, 0, data.Length);

                    return name;
                }
                catch (CharacteristicReadException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error reading firmware version: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not read data from firmware version characteristic", ex);
                }
            }

            throw new TlcCharacteristicException("Could not find firmware version characteristic");
        }

        private async Task<string> GetHardwareVersion(IService deviceInformationService)
        {
            var hardwareVersionCharacteristic = await deviceInformationService.GetCharacteristicAsync(TlcConstants.HardwareVersionCharacteristicGuid);

            if (hardwareVersionCharacteristic != null)
            {
                try
                {
                    var data = await hardwareVersionCharacteristic.ReadAsync();
                    var name = Encoding.UTF8.GetString(data, 0, data.Length);

                    return name;
                }
                catch (CharacteristicReadException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error reading hardware version: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not read data from hardware version characteristic", ex);
                }
            }

            throw new TlcCharacteristicException("Could not find hardware version characteristic");
        }

        private async Task<string> GetSerialNumber(IService deviceInformationService)
        {
            var serialNumberCharacteristic = await deviceInformationService.GetCharacteristicAsync(TlcConstants.SerialNumberCharacteristicGuid);

            if (serialNumberCharacteristic != null)
            {
                try
                {
                    var data = await serialNumberCharacteristic.ReadAsync();
                    var serialNumber = Encoding.UTF8.GetString(data, 0, data.Length);

                    return serialNumber;
                }
                catch (CharacteristicReadException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error reading serialNumber: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not read data from serialNumber characteristic", ex);
                }
            }

            throw new TlcCharacteristicException("Could not find serialNumber characteristic");
        }

        /// <summary>
        /// Keeps the system id as hex pairs joined by hyphens rather than decoding it as text; for
        /// example, bytes 0x01, 0xAB become "01-AB".
        /// </summary>
        private async Task<string> GetSystemId(IService deviceInformationService)
        {
            var systemIdCharacteristic = await deviceInformationService.GetCharacteristicAsync(TlcConstants.SystemIdCharacteristicGuid);

            if (systemIdCharacteristic != null)
            {
                try
                {
                    var data = await systemIdCharacteristic.ReadAsync();
                    var systemId = BitConverter.ToString(data);

                    return systemId;
                }
                catch (CharacteristicReadException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error reading systemId: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not read data from systemId characteristic", ex);
                }
            }

            throw new TlcCharacteristicException("Could not find systemId characteristic");
        }

        /// <summary>
        /// Writes the name, then the bottle parameters, then the four curves, and finally the store
        /// command with byte 1, so that command follows every value. All encrypted writes go
        /// through the same RC4 service instance, in this order.
        /// </summary>
        private async Task SetDeviceInformation(IService service, string name, BottleDefinition bottleDefinition, IRc4EncryptionService rc4EncryptionService)
        {
            await SetDeviceName(service, name, rc4EncryptionService).ConfigureAwait(false);

            await SetBottleTypeCharacteristic(
                service,
                bottleDefinition.BottleType,
                bottleDefinition.BottleWeightInGram,
                bottleDefinition.DbVersion,
                bottleDefinition.GasType,
                bottleDefinition.GasLevelInPercent,
                rc4EncryptionService
            ).ConfigureAwait(false);

            await SetHeight(service, bottleDefinition.HeightCharacteristicCurve, rc4EncryptionService).ConfigureAwait(false);
            await SetVolume(service, bottleDefinition.VolumeCharacteristicCurve, rc4EncryptionService).ConfigureAwait(false);
            await SetVelocity(service, bottleDefinition.VelocityCharacteristicCurve, rc4EncryptionService).ConfigureAwait(false);
            await SetDensity(service, bottleDefinition.DensityCharacteristicCurve, rc4EncryptionService).ConfigureAwait(false);

            await SaveDataPersistently(service);
        }

        private async Task SaveDataPersistently(IService service)
        {
            var storeNvCharacteristic = await service.GetCharacteristicAsync(TlcConstants.StoreNvCharacteristicGuid);
            await storeNvCharacteristic.WriteAsync(new byte[] { 1 });
        }

        /// <summary>
        /// Copies the name into a zero-filled 12-byte buffer; for example, "Van 1" fills five bytes
        /// and leaves seven zeros. Copying name.Length bytes works because the name regex allows
        /// only single-byte characters, and at most 12 of them.
        /// </summary>
        private async Task SetDeviceName(IService service, string name, IRc4EncryptionService rc4EncryptionService)
        {
            var deviceNameCharacteristic = await service.GetCharacteristicAsync(TlcConstants.DeviceNameCharacteristicGuid);
            if (deviceNameCharacteristic != null)
            {
                try
                {
                    var data = new byte[12];
                    Array.Copy(Encoding.UTF8.GetBytes(name), 0, data, 0, name.Length);

                    var encryptedData = rc4EncryptionService.Encrypt(data);
                    await deviceNameCharacteristic.WriteAsync(encryptedData);
                }
                catch (CharacteristicWriteException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error setting device name: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not save name to characteristic", ex);
                }
            }
            else
            {
                throw new TlcCharacteristicException("Could not find device name characteristic");
            }
        }

        /// <summary>
        /// Uses a six-byte layout: bottle type, weight in hundreds of grams as a little-endian
        /// 16-bit value, database version, gas byte and fill percent. For example, type 2, 11000 g,
        /// version 7, gas 0 and 80% give 02 6E 00 07 00 50 before encryption.
        /// </summary>
        private async Task SetBottleTypeCharacteristic(IService service, int bottleType, int bottleWeightInGram, int dbVersion, int gasType, int gasLevelInPercent, IRc4EncryptionService rc4EncryptionService)
        {
            var bottleTypeCharacteristic = await service.GetCharacteristicAsync(TlcConstants.BottleTypeCharacteristicGuid);

            if (bottleTypeCharacteristic != null)
            {
                try
                {
                    var data = new byte[6];

                    data[0] = (byte)bottleType;

                    var bottleWeight = BitConverter.GetBytes((UInt16)(bottleWeightInGram / 100));
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(bottleWeight);
                    }
                    Array.Copy(bottleWeight, 0, data, 1, 2);

                    data[3] = (byte)dbVersion;
                    data[4] = (byte)gasType;
                    data[5] = (byte)gasLevelInPercent;

                    var encryptedData = rc4EncryptionService.Encrypt(data);
                    await bottleTypeCharacteristic.WriteAsync(encryptedData);
                }
                catch (CharacteristicWriteException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error setting bottle type characterstic: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not save data to bottle type characteristic", ex);
                }
            }
            else
            {
                throw new TlcCharacteristicException("Could not find bottle type characteristic");
            }
        }

        /// <summary>
        /// The four curve setters share one pattern: encrypt the prepared bytes and write them.
        /// Both a write error and a missing characteristic become TlcCharacteristicException.
        /// </summary>
        private async Task SetHeight(IService service, byte[] height, IRc4EncryptionService rc4EncryptionService)
        {
            var heightCharacteristic = await service.GetCharacteristicAsync(TlcConstants.HeightCharacteristicGuid);
            if (heightCharacteristic != null)
            {
                try
                {
                    var encryptedHeight = rc4EncryptionService.Encrypt(height);
                    await heightCharacteristic.WriteAsync(encryptedHeight);
                }
                catch (CharacteristicWriteException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error setting height: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not save height to characteristic", ex);
                }
            }
            else
            {
                throw new TlcCharacteristicException("Could not find height characteristic");
            }
        }

        /// <summary>
        /// Receives the 20-byte volume curve built in CreateBottleDefinitionFromBottleTypes.
        /// </summary>
        private async Task SetVolume(IService service, byte[] volume, IRc4EncryptionService rc4EncryptionService)
        {
            var volumeCharacteristic = await service.GetCharacteristicAsync(TlcConstants.VolumeCharacteristicGuid);
            if (volumeCharacteristic != null)
            {
                try
                {
                    var encryptedVolume = rc4EncryptionService.Encrypt(volume);
                    await volumeCharacteristic.WriteAsync(encryptedVolume);
                }
                catch (CharacteristicWriteException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error setting volume: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not save volume to characteristic", ex);
                }
            }
            else
            {
                throw new TlcCharacteristicException("Could not find volume characteristic");
            }
        }

        /// <summary>
        /// Receives the ten-byte velocity curve, one byte per position.
        /// </summary>
        private async Task SetVelocity(IService service, byte[] velocity, IRc4EncryptionService rc4EncryptionService)
        {
            var velocityCharacteristic = await service.GetCharacteristicAsync(TlcConstants.VelocityCharacteristicGuid);
            if (velocityCharacteristic != null)
            {
                try
                {
                    var encryptedVelocity = rc4EncryptionService.Encrypt(velocity);
                    await velocityCharacteristic.WriteAsync(encryptedVelocity);
                }
                catch (CharacteristicWriteException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error setting velocity: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not save velocity to characteristic", ex);
                }
            }
            else
            {
                throw new TlcCharacteristicException("Could not find velocity characteristic");
            }
        }

        /// <summary>
        /// Receives the ten-byte density curve, the last encrypted write before the store command.
        /// </summary>
        private async Task SetDensity(IService service, byte[] density, IRc4EncryptionService rc4EncryptionService)
        {
            var densityCharacteristic = await service.GetCharacteristicAsync(TlcConstants.DensityCharacteristicGuid);
            if (densityCharacteristic != null)
            {
                try
                {
                    var encryptedDensity = rc4EncryptionService.Encrypt(density);
                    await densityCharacteristic.WriteAsync(encryptedDensity);
                }
                catch (CharacteristicWriteException ex)
                {
                    Mvx.TaggedTrace(MvxTagTrace, "Error setting density: {0}", ex.Message);
                    throw new TlcCharacteristicException("Could not save density to characteristic", ex);
                }
            }
            else
            {
                throw new TlcCharacteristicException("Could not find density characteristic");
            }
        }

        /// <summary>
        /// Searches only the adapter's DiscoveredDevices, so a device must have been seen by a scan
        /// before any connection-based operation can reach it.
        /// </summary>
        private IDevice GetBluetoothDeviceForId(Guid deviceId)
        {
            foreach (IDevice device in _bluetooth.Adapter.DiscoveredDevices)
            {
                if (device.Id.Equals(deviceId))
                {
                    return device;
                }
            }

            throw new TlcConnectionException("Could not find bluetooth device for id");
        }

        /// <summary>
        /// Base64 encoding lets the raw password bytes be stored as a string;
        /// GetPasswordFromSecureUserPreferences reverses it.
        /// </summary>
        private void SavePasswordInSecureUserPreferences(IDevice device, byte[] password)
        {
            var passwordAsBase64 = Convert.ToBase64String(password);
            _nMSecureUserPreferencesService.PutString(device.Id.ToString(), passwordAsBase64);
        }

        private void RemovePasswordFromSecureUserPreferences(IDevice device)
        {
            _nMSecureUserPreferencesService.Remove(device.Id.ToString());
        }

        /// <summary>
        /// A missing entry yields null, and Convert.FromBase64String then throws
        /// ArgumentNullException. Every caller except the two measurement methods checks
        /// IsDevicePaired first.
        /// </summary>
        private byte[] GetPasswordFromSecureUserPreferences(IDevice device)
        {
            return Convert.FromBase64String(_nMSecureUserPreferencesService.GetString(device.Id.ToString()));
        }

        /// <summary>
        /// Only the first CompleteLocalName record is examined. If its first two bytes match the
        /// fixed values, the device is accepted; otherwise the loop stops and the device is
        /// rejected. A device with no such record is rejected too.
        /// </summary>
        private bool IsTlcDevice(IDevice device)
        {
            foreach (AdvertisementRecord advertisementRecord in device.AdvertisementRecords)
            {
                if (advertisementRecord.Type.Equals(AdvertisementRecordType.CompleteLocalName))
                {
                    var data = advertisementRecord.Data;
                    if (data != null && data.Length > 1 && data[0] == 84 && (data[1] == 239 || data[1] == 169))
                    {
                        return true;
                    }
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes the CompleteLocalName payload as UTF-8, drops its first two characters and
        /// removes NUL padding. When no such record exists, the localized "CommonUnknown" text is
        /// returned instead.
        /// </summary>
        private string GetDeviceName(IDevice device)
        {
            foreach (AdvertisementRecord advertisementRecord in device.AdvertisementRecords)
            {
                if (advertisementRecord.Type.Equals(AdvertisementRecordType.CompleteLocalName))
                {
                    var data = advertisementRecord.Data;
                    var name = System.Text.Encoding.UTF8.GetString(data, 0, data.Length).Substring(2).Replace("\0", string.Empty);

                    return name;
                }
            }

            return QuasaDex.Resources.Core.NMResources.GetString("CommonUnknown");
        }

        /// <summary>
        /// A device with no manufacturer data is treated as not being in pairing mode.
        /// </summary>
        private bool IsReadyForPairing(IDevice device)
        {
            var manufacturerSpecificData = device.GetManufacturerSpecificData();

            if (manufacturerSpecificData == null)
            {
                return false;
            }

            return manufacturerSpecificData.IsInPairingMode;
        }

        /// <summary>
        /// PasswordUtils turns the password into the RC4 key. Every RC4 service created in this
        /// class for a connected operation is keyed here before it encrypts or decrypts anything.
        /// </summary>
        private void InitializeEncryption(byte[] password, IRc4EncryptionService rc4EncryptionService)
        {
            var key = PasswordUtils.TransformPasswordForEncryption(password);
            rc4EncryptionService.Initalize(key);
        }
    }
}
