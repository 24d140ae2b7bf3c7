/*
 * The device-level contract for TLC units. It scans separately for unpaired and paired units, with
 * events when a unit appears or disappears, and lists the units currently known. It configures or
 * updates a unit with a custom or a predefined bottle, unpairs it, runs measurements, and reads
 * its serial number and system id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace ZendaTra.Core
{
    public interface ITlcDeviceConnectionService
    {
        event EventHandler<UnpairedTlcDeviceEventArgs> UnpairedTlcDeviceDetected;
        event EventHandler<UnpairedTlcDeviceEventArgs> UnpairedTlcDeviceDisappeared;

        event EventHandler<PairedTlcDeviceEventArgs> PairedTlcDeviceDetected;
        event EventHandler<PairedTlcDeviceEventArgs> PairedTlcDeviceDisappeared;

        void StartScanningForUnpairedTlcDevices();
        void StopScanningForUnpairedTlcDevices();

        void StartScanningForPairedTlcDevices();
        void StopScanningForPairedTlcDevices();

        IList<UnpairedTlcDevice> GetUnpairedTlcDevices();
        IList<PairedTlcDevice> GetPairedTlcDevices();

        /// <summary>
        /// The custom variant describes the bottle by gas type, weight in grams and fill level in
        /// percent. The predefined variant names it by a numeric bottle type instead.
        /// </summary>
        Task<PairedTlcDevice> ConfigureUnpairedTlcDeviceWithCustomBottleDefinition(Guid deviceId, string deviceName, GasType gasType, int bottleWeightInGram, int gasLevelInPercent);
        Task<PairedTlcDevice> ConfigureUnpairedTlcDeviceWithPredefinedBottleDefinition(Guid deviceId, string deviceName, int bottleType);

        Task<PairedTlcDevice> UpdatePairedTlcDeviceInformationWithCustomBottleDefinition(Guid deviceId, string deviceName, GasType gasType, int bottleWeightInGram, int gasLevelInPercent);
        Task<PairedTlcDevice> UpdatePairedTlcDeviceInformationWithPredefinedBottleDefinition(Guid deviceId, string deviceName, int bottleType);

        void UnpairPairedTlcDevice(Guid deviceId);

        /// <summary>
        /// InitializeMeasurement takes no token, while TriggerMeasurement accepts a
        /// CancellationToken so a pending reading can be cancelled.
        /// </summary>
        Task<MeasurementData> InitializeMeasurement(Guid deviceId);
        Task<MeasurementData> TriggerMeasurement(Guid deviceId, CancellationToken cancellationToken);

        Task<SerialNumberAndSystemId> GetSerialNumberAndSystemId(Guid deviceId);
    }
}
