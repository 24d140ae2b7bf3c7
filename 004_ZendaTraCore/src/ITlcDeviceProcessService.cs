/*
 * The process-layer counterpart of ITlcDeviceConnectionService, with the same scan events, scan
 * controls and device lists. Its configure and update calls also take a country code, and
 * unpairing returns a Task. It adds reads of cached devices. It also has a call that fetches the
 * serial number and system id and stores them locally instead of returning them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZendaTra.Core
{
	public interface ITlcDeviceProcessService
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
		/// Each of the four configure and update calls takes countryCode as its last parameter,
		/// next to the bottle definition.
		/// </summary>
		Task<PairedTlcDevice> ConfigureUnpairedTlcDeviceWithCustomBottleDefinition(Guid deviceId, string deviceName, GasType gasType, int bottleWeightInGram, int gasLevelInPercent, string countryCode);
		Task<PairedTlcDevice> ConfigureUnpairedTlcDeviceWithPredefinedBottleDefinition(Guid deviceId, string deviceName, int bottleType, string countryCode);

		Task<PairedTlcDevice> UpdatePairedTlcDeviceInformationWithCustomBottleDefinition(Guid deviceId, string deviceName, GasType gasType, int bottleWeightInGram, int gasLevelInPercent, string countryCode);
		Task<PairedTlcDevice> UpdatePairedTlcDeviceInformationWithPredefinedBottleDefinition(Guid deviceId, string deviceName, int bottleType, string countryCode);

		Task UnpairPairedTlcDevice(Guid deviceId);

		/// <summary>
		/// GetCachedTlcDevice takes the id as a string, like ITlcDeviceDataService.GetTlcDevice,
		/// while the live device calls take a Guid.
		/// </summary>
		Task<IList<PairedTlcDevice>> GetAllCachedTlcDevices();
		Task<PairedTlcDevice> GetCachedTlcDevice(string deviceId);

		Task<MeasurementData> InitializeMeasurement(Guid deviceId);
		Task<MeasurementData> TriggerMeasurement(Guid deviceId, CancellationToken cancellationToken);

		Task GetSerialNumberAndSystemIdAndStoreLocally(Guid deviceId);
	}
}
