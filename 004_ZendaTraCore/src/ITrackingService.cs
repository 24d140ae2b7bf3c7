/*
 * High-level tracking calls, each recording one named event. They cover the tracking switch, add
 * and save-config outcomes with retry counts, measurement refresh and initialise, unit deletion,
 * the connected-unit count, phone and app info, the bottle database version, and per-unit info and
 * measurements.
 */
using System.Runtime.CompilerServices;

namespace ZendaTra.Core
{
    public interface ITrackingService
    {
		void TrackTrackingStatistics(bool isOn);

        void TrackAddingLevelControlSuccessful(DeviceInformation deviceInformation, int failedRetries);
		void TrackAddingLevelControlFailed(DeviceInformation deviceInformation, int failedRetries);

		void TrackSavingConfigSuccessful(DeviceInformation deviceInformation, int failedRetries);
		void TrackSavingConfigFailed(DeviceInformation deviceInformation, int failedRetries);

		void TrackConfigFailedAction(string action);

		void TrackMeasureRefresh();

		void TrackMeasureInitialize();

        void TrackDeleteLevelControl(string serialNumber);

	    void TrackNumberOfConnectedLevelControls(int count);

		void TrackMobileDeviceInfo(string manufacturer, string model, string systemName, string systemVersion, string appVersion, string appBuild);

		void TrackMobileDeviceBottleDatabaseVersion(string bottleDatabaseVersion);

		/// <summary>
		/// Takes both the new and the old device, so an implementation can skip info that has not
		/// changed.
		/// </summary>
		void TrackLevelControlInfo(PairedTlcDevice newPairedTlcDevice, PairedTlcDevice oldPairedTlcDevice);

		void TrackLevelControlMeasure(PairedTlcDevice pairedTlcDevice, int measureLimit, int measurementQuality, int remainingLifeInTenthOfADay, int rssi);
	}
}
