/*
 * Sits between the device connection service and the device file cache. It relays scan events,
 * runs configure, update, measure and unpair operations on devices, and keeps each device's cached
 * record in step with the results. Each Start method subscribes to the connection service's events
 * before starting that scan, and each Stop method unsubscribes before stopping it. A second Start
 * without a Stop adds the handlers once more. Paired detections are merged with the cached record
 * before being re-raised, while unpaired events and disappearances pass straight through.
 * Configuring and unpairing also report the cached device count to tracking.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZendaTra.Core
{
    public class TlcDeviceProcessService : ITlcDeviceProcessService
    {
        public event EventHandler<UnpairedTlcDeviceEventArgs> UnpairedTlcDeviceDetected;
        public event EventHandler<UnpairedTlcDeviceEventArgs> UnpairedTlcDeviceDisappeared;
        public event EventHandler<PairedTlcDeviceEventArgs> PairedTlcDeviceDetected;
        public event EventHandler<PairedTlcDeviceEventArgs> PairedTlcDeviceDisappeared;

        private readonly ITlcDeviceConnectionService _tlcDeviceConnectionService;
        private readonly ITlcDeviceDataService _tlcDeviceDataService;
        private readonly ITrackingService _trackingService;

        public TlcDeviceProcessService(ITlcDeviceConnectionService tlcDeviceConnectionService, ITlcDeviceDataService tlcDeviceDataService, ITrackingService trackingService)
        {
            _tlcDeviceConnectionService = tlcDeviceConnectionService;
            _tlcDeviceDataService = tlcDeviceDataService;
            _trackingService = trackingService;
        }

        public void StartScanningForPairedTlcDevices()
        {
            // Handlers are attached before the scan starts, so no detection raised at startup is
            // missed.
            _tlcDeviceConnectionService.PairedTlcDeviceDetected += OnPairedDeviceDiscovered;
            _tlcDeviceConnectionService.PairedTlcDeviceDisappeared += OnPairedDeviceDisappeared;
            _tlcDeviceConnectionService.StartScanningForPairedTlcDevices();
        }

        public void StartScanningForUnpairedTlcDevices()
        {
            _tlcDeviceConnectionService.UnpairedTlcDeviceDetected += OnUnpairedDeviceDiscovered;
            _tlcDeviceConnectionService.UnpairedTlcDeviceDisappeared += OnUnpairedDeviceDisappeared;

            _tlcDeviceConnectionService.StartScanningForUnpairedTlcDevices();
        }

        public void StopScanningForPairedTlcDevices()
        {
            // Handlers are removed before the scan stops, so late events from the stopping scan
            // are not relayed.
            _tlcDeviceConnectionService.PairedTlcDeviceDetected -= OnPairedDeviceDiscovered;
            _tlcDeviceConnectionService.PairedTlcDeviceDisappeared -= OnPairedDeviceDisappeared;
            _tlcDeviceConnectionService.StopScanningForPairedTlcDevices();
        }

        public void StopScanningForUnpairedTlcDevices()
        {
            _tlcDeviceConnectionService.UnpairedTlcDeviceDetected -= OnUnpairedDeviceDiscovered;
            _tlcDeviceConnectionService.UnpairedTlcDeviceDisappeared -= OnUnpairedDeviceDisappeared;
            _tlcDeviceConnectionService.StopScanningForUnpairedTlcDevices();
        }

        public IList<PairedTlcDevice> GetPairedTlcDevices()
        {
            return _tlcDeviceConnectionService.GetPairedTlcDevices();
        }

        public IList<UnpairedTlcDevice> GetUnpairedTlcDevices()
        {
            return _tlcDeviceConnectionService.GetUnpairedTlcDevices();
        }

        /// <summary>
        /// The device is configured first. The country code is then set only on the returned
        /// object, and the object is saved to the cache. The count is tracked after the save so
        /// that it includes the new device. Null is passed as the previous state because there is
        /// none.
        /// </summary>
        public async Task<PairedTlcDevice> ConfigureUnpairedTlcDeviceWithCustomBottleDefinition(Guid deviceId, string deviceName, GasType gasType, int bottleWeightInGram, int gasLevelInPercent, string countryCode)
        {
            var pairedTlcDevice = await _tlcDeviceConnectionService.ConfigureUnpairedTlcDeviceWithCustomBottleDefinition(deviceId, deviceName, gasType, bottleWeightInGram, gasLevelInPercent).ConfigureAwait(false);

            pairedTlcDevice.CountryCode = countryCode;
            await _tlcDeviceDataService.AddDeviceToCache(pairedTlcDevice).ConfigureAwait(false);

            // This call is not wrapped in ConfigureAwait(false) like the calls before it, so it
            // resumes on whatever context the awaited cache call completed on.
            await TrackNumberOfPairedDevices();
            _trackingService.TrackLevelControlInfo(pairedTlcDevice, null);

            return pairedTlcDevice;
        }

        public async Task<PairedTlcDevice> ConfigureUnpairedTlcDeviceWithPredefinedBottleDefinition(Guid deviceId, string deviceName, int bottleType, string countryCode)
        {
            var pairedTlcDevice = await _tlcDeviceConnectionService.ConfigureUnpairedTlcDeviceWithPredefinedBottleDefinition(deviceId, deviceName, bottleType).ConfigureAwait(false);

            pairedTlcDevice.CountryCode = countryCode;
            await _tlcDeviceDataService.AddDeviceToCache(pairedTlcDevice).ConfigureAwait(false);

            await TrackNumberOfPairedDevices();
            _trackingService.TrackLevelControlInfo(pairedTlcDevice, null);

            return pairedTlcDevice;
        }

        public async Task<PairedTlcDevice> UpdatePairedTlcDeviceInformationWithCustomBottleDefinition(Guid deviceId, string deviceName, GasType gasType, int bottleWeightInGram, int gasLevelInPercent, string countryCode)
        {
            // The cached record is read before the device is changed, so tracking receives both
            // the old and new state. The old record is null if the device was never cached.
            var oldPairedTlcDevice = await _tlcDeviceDataService.GetTlcDevice(deviceId.ToString());

            var pairedTlcDevice = await _tlcDeviceConnectionService.UpdatePairedTlcDeviceInformationWithCustomBottleDefinition(deviceId, deviceName, gasType, bottleWeightInGram, gasLevelInPercent).ConfigureAwait(false);

            pairedTlcDevice.CountryCode = countryCode;
            await _tlcDeviceDataService.AddDeviceToCache(pairedTlcDevice).ConfigureAwait(false);

            // Updating does not change how many devices exist, so the count is not tracked again
            // here.
            _trackingService.TrackLevelControlInfo(pairedTlcDevice, oldPairedTlcDevice);

            return pairedTlcDevice;
        }

        public async Task<PairedTlcDevice> UpdatePairedTlcDeviceInformationWithPredefinedBottleDefinition(Guid deviceId, string deviceName, int bottleType, string countryCode)
        {
            var oldPairedTlcDevice = await _tlcDeviceDataService.GetTlcDevice(deviceId.ToString());

            var pairedTlcDevice = await _tlcDeviceConnectionService.UpdatePairedTlcDeviceInformationWithPredefinedBottleDefinition(deviceId, deviceName, bottleType).ConfigureAwait(false);

            pairedTlcDevice.CountryCode = countryCode;
            await _tlcDeviceDataService.AddDeviceToCache(pairedTlcDevice).ConfigureAwait(false);

            _trackingService.TrackLevelControlInfo(pairedTlcDevice, oldPairedTlcDevice);

            return pairedTlcDevice;
        }

        /// <summary>
        /// The device is unpaired, then its file is deleted, then the count is recomputed from the
        /// cache, so the removed device is no longer counted.
        /// </summary>
        public async Task UnpairPairedTlcDevice(Guid deviceId)
        {
            _tlcDeviceConnectionService.UnpairPairedTlcDevice(deviceId);
            await _tlcDeviceDataService.DeleteDeviceFromCache(deviceId);

            await TrackNumberOfPairedDevices();
        }

        public Task<IList<PairedTlcDevice>> GetAllCachedTlcDevices()
        {
            return _tlcDeviceDataService.GetAllCachedTlcDevices();
        }

        public Task<PairedTlcDevice> GetCachedTlcDevice(string deviceId)
        {
            return _tlcDeviceDataService.GetTlcDevice(deviceId);
        }

        /// <summary>
        /// The returned data's readings are read directly in the cache update, so the connection
        /// service must hand back already decrypted data; otherwise the getters throw
        /// MeasurementDataException.
        /// </summary>
        public async Task<MeasurementData> InitializeMeasurement(Guid deviceId)
        {
            var measurementData = await _tlcDeviceConnectionService.InitializeMeasurement(deviceId);
            await GetPairedDeviceFromCacheAndUpdateAndSaveAgain(deviceId, measurementData);
            return measurementData;
        }

        public async Task<MeasurementData> TriggerMeasurement(Guid deviceId, System.Threading.CancellationToken cancellationToken)
        {
            var measurementData = await _tlcDeviceConnectionService.TriggerMeasurement(deviceId, cancellationToken);
            await GetPairedDeviceFromCacheAndUpdateAndSaveAgain(deviceId, measurementData);
            return measurementData;
        }

        /// <summary>
        /// The device must already be cached, because GetTlcDevice returns null otherwise and the
        /// property assignments below then throw.
        /// </summary>
        public async Task GetSerialNumberAndSystemIdAndStoreLocally(Guid deviceId)
        {
            var serialNumberAndSystemId = await _tlcDeviceConnectionService.GetSerialNumberAndSystemId(deviceId);

            var pairedTlcDevice = await _tlcDeviceDataService.GetTlcDevice(deviceId.ToString());
            pairedTlcDevice.SerialNumber = serialNumberAndSystemId.SerialNumber;
            pairedTlcDevice.SystemId = serialNumberAndSystemId.SystemId;

            await _tlcDeviceDataService.AddDeviceToCache(pairedTlcDevice);

            _trackingService.TrackLevelControlInfo(pairedTlcDevice, null);
        }

        /// <summary>
        /// This is a read-modify-write of the whole cached record. Only battery, gram and percent
        /// levels, quality and a UTC timestamp change; every other stored field keeps its cached
        /// value. It requires a cached record, as a null result makes the assignments throw.
        /// </summary>
        private async Task GetPairedDeviceFromCacheAndUpdateAndSaveAgain(Guid deviceId, MeasurementData measurementData)
        {
            var pairedTlcDevice = await _tlcDeviceDataService.GetTlcDevice(deviceId.ToString());
            pairedTlcDevice.BatteryLevel = measurementData.BatteryLevel;
            pairedTlcDevice.GasLevelInGram = measurementData.GasLevelInGram;
            pairedTlcDevice.GasLevelInPercent = measurementData.GasLevelInPercent;
            pairedTlcDevice.MeasurementQuality = measurementData.MeasurementQuality;
            pairedTlcDevice.LastUpdatedTimeStamp = DateTime.UtcNow;

            await _tlcDeviceDataService.AddDeviceToCache(pairedTlcDevice);
        }

        /// <summary>
        /// Async void event handler: exceptions from the cache cannot reach the raiser, so a failed
        /// cache read or write drops this report here, and the relayed event fires only after the
        /// cache lookup completes.
        /// </summary>
        private async void OnPairedDeviceDiscovered(object sender, PairedTlcDeviceEventArgs args)
        {
            try
            {
                // discoveredDevice is the same object as args.Device, so every change made below
                // is visible to subscribers that receive the re-raised args.
                PairedTlcDevice discoveredDevice = args.Device;

                var pairedTlcDevice = await _tlcDeviceDataService.GetTlcDevice(args.Device.Id.ToString());
                if (pairedTlcDevice != null)
                {
                    // For a known device, the cached record supplies the country code, versions,
                    // bottle weight, serial number and system id, overwriting whatever values the
                    // detection carried.
                    discoveredDevice.CountryCode = pairedTlcDevice.CountryCode;
                    discoveredDevice.FirmwareVersion = pairedTlcDevice.FirmwareVersion;
                    discoveredDevice.HardwareVersion = pairedTlcDevice.HardwareVersion;
                    discoveredDevice.DatabaseVersion = pairedTlcDevice.DatabaseVersion;
                    discoveredDevice.BottleWeightInGram = pairedTlcDevice.BottleWeightInGram;
                    discoveredDevice.SerialNumber = pairedTlcDevice.SerialNumber;
                    discoveredDevice.SystemId = pairedTlcDevice.SystemId;

                    // When the detected readings are out of range, the cached readings and
                    // timestamp replace them. The event is raised without writing, so the
                    // out-of-range values never reach the cache. For example, a battery level of
                    // 120 takes this branch.
                    if (AreValuesImplausible(discoveredDevice))
                    {
                        discoveredDevice.BatteryLevel = pairedTlcDevice.BatteryLevel;
                        discoveredDevice.GasLevelInGram = pairedTlcDevice.GasLevelInGram;
                        discoveredDevice.GasLevelInPercent = pairedTlcDevice.GasLevelInPercent;
                        discoveredDevice.LastUpdatedTimeStamp = pairedTlcDevice.LastUpdatedTimeStamp;

                        PairedTlcDeviceDetected?.Invoke(this, args);
                        return;
                    }
                }

                // This save is reached when the readings are plausible or the device is not cached
                // yet. A new device is therefore stored with its readings unchecked, and a known
                // device's file is replaced by the merged object.
                await _tlcDeviceDataService.AddDeviceToCache(discoveredDevice);
                PairedTlcDeviceDetected?.Invoke(this, args);
            }
            catch (Exception)
            {
                // The device's next advertisement is reported again.
            }
        }

        /// <summary>
        /// All ranges are inclusive. Battery and percent must lie from 0 to 100, and grams from 0
        /// to 65000. For example, a gram level of 65100 or a percent of -1 returns true.
        /// </summary>
        private bool AreValuesImplausible(PairedTlcDevice pairedTlcDevice)
        {
            if (pairedTlcDevice.BatteryLevel < 0 || pairedTlcDevice.BatteryLevel > 100)
            {
                return true;
            }

            if (pairedTlcDevice.GasLevelInPercent < 0 || pairedTlcDevice.GasLevelInPercent > 100)
            {
                return true;
            }

            if (pairedTlcDevice.GasLevelInGram < 0 || pairedTlcDevice.GasLevelInGram > 65000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disappearances are relayed with the same args and leave the cache untouched.
        /// </summary>
        private void OnPairedDeviceDisappeared(object sender, PairedTlcDeviceEventArgs args)
        {
            PairedTlcDeviceDisappeared?.Invoke(this, args);
        }

        private void OnUnpairedDeviceDiscovered(object sender, UnpairedTlcDeviceEventArgs args)
        {
            UnpairedTlcDeviceDetected?.Invoke(this, args);
        }

        private void OnUnpairedDeviceDisappeared(object sender, UnpairedTlcDeviceEventArgs args)
        {
            UnpairedTlcDeviceDisappeared?.Invoke(this, args);
        }

        /// <summary>
        /// Counts the cache files that parse as devices, not the devices currently in range.
        /// </summary>
        private async Task TrackNumberOfPairedDevices()
        {
            var pairedDevices = await GetAllCachedTlcDevices();
            _trackingService.TrackNumberOfConnectedLevelControls(pairedDevices.Count);
        }
    }
}
