/*
 * Turns app-level tracking calls into TrackingEvent records and hands them to
 * ITrackingProcessService. Each public method builds a string-to-object dictionary keyed by
 * TrackingEventParameters and passes it, with a TrackingEventNames name, to Track. On a
 * thread-pool task, Track reads the stored device id, serializes the dictionary to JSON, samples
 * internet reachability, and adds a new event id and the UTC time before forwarding the event.
 * Public methods return before this work finishes. Level-control info is sent only for a first
 * device or when its identifying fields change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;

using QuasaDex.Network.Core.Reachability;

namespace ZendaTra.Core
{
    public class TrackingService : ITrackingService
    {
		private readonly ITrackingProcessService _trackingProcessService;
		/// <summary>
		/// Supplies the device id stamped on every event that Track builds.
		/// </summary>
		private readonly ITrackingDataService _trackingDataService;
		/// <summary>
		/// Used only to record whether the internet was reachable when an event was created; it
		/// does not decide whether anything is sent.
		/// </summary>
		private readonly INMReachabilityService _reachabilityService;
	    /// <summary>
	    /// Read in TrackLevelControlMeasure so that serial number, firmware and database version
	    /// come from the cached device rather than the passed one.
	    /// </summary>
	    private readonly ITlcDeviceDataService _tlcDeviceDataService;

		public TrackingService(
			ITrackingProcessService trackingProcessService,
			ITrackingDataService trackingDataService,
			INMReachabilityService reachabilityService,
			ITlcDeviceDataService tlcDeviceDataService)
		{
			_trackingProcessService = trackingProcessService;
			_trackingDataService = trackingDataService;
			_reachabilityService = reachabilityService;
		    _tlcDeviceDataService = tlcDeviceDataService;
		}

		/// <summary>
		/// The switch state is recorded as the text "on" or "off" rather than a boolean, so true
		/// gives {"tracking":"on"}.
		/// </summary>
		public void TrackTrackingStatistics(bool isOn)
		{
		    var parameters = new Dictionary<string, object>();
		    if (isOn)
		    {
		        parameters.Add(TrackingEventParameters.Tracking, "on");
		    }
		    else
		    {
		        parameters.Add(TrackingEventParameters.Tracking, "off");
		    }

		    Track(TrackingEventNames.EVTrackingStatistics, parameters);
		}

		/// <summary>
		/// Add and save-config outcomes share one parameter builder; they differ only in event name
		/// and in the result text "success" or "failed".
		/// </summary>
		public void TrackAddingLevelControlSuccessful(DeviceInformation deviceInformation, int failedRetries)
		{
			TrackAddLevelControlResult("success", deviceInformation, failedRetries);
		}

		public void TrackAddingLevelControlFailed(DeviceInformation deviceInformation, int failedRetries)
		{
			TrackAddLevelControlResult("failed", deviceInformation, failedRetries);
		}

		private void TrackAddLevelControlResult(string result, DeviceInformation deviceInformation, int failedRetries)
		{
			Track(TrackingEventNames.EVAddLevelControl, CreateDeviceConfigurationParameters(result, deviceInformation, failedRetries));
		}

		public void TrackSavingConfigSuccessful(DeviceInformation deviceInformation, int failedRetries)
		{
			TrackSaveConfigResult("success", deviceInformation, failedRetries);
		}

		public void TrackSavingConfigFailed(DeviceInformation deviceInformation, int failedRetries)
		{
			TrackSaveConfigResult("failed", deviceInformation, failedRetries);
		}

		private void TrackSaveConfigResult(string result, DeviceInformation deviceInformation, int failedRetries)
		{
			Track(TrackingEventNames.EVSaveConfig, CreateDeviceConfigurationParameters(result, deviceInformation, failedRetries));
		}

		/// <summary>
		/// A null device, or a null serial number or firmware, becomes an empty string, so all four
		/// keys are always present. For example, a null device with 2 retries gives result
		/// "failed", Serialnr "", FW "" and failedRetries 2.
		/// </summary>
		private Dictionary<string, object> CreateDeviceConfigurationParameters(string result, DeviceInformation deviceInformation, int failedRetries)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add(TrackingEventParameters.Result, result);
			parameters.Add(TrackingEventParameters.SerialNumber, deviceInformation?.SerialNumber ?? string.Empty);
			parameters.Add(TrackingEventParameters.Firmware, deviceInformation?.FirmwareVersion ?? string.Empty);
			parameters.Add(TrackingEventParameters.FailedRetries, failedRetries);
			return parameters;
		}

		public void TrackConfigFailedAction(string action)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add(TrackingEventParameters.Action, action);
			Track(TrackingEventNames.EVConfigFailedAction, parameters);
		}

		/// <summary>
		/// Passing null parameters makes Track store a null parameter string rather than any JSON
		/// text.
		/// </summary>
		public void TrackMeasureRefresh()
		{
			Track(TrackingEventNames.EVMeasureRefresh, null);
		}

		public void TrackMeasureInitialize()
		{
			Track(TrackingEventNames.EVMeasureInitialize, null);
		}

		public void TrackDeleteLevelControl(string serialNumber)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add(TrackingEventParameters.SerialNumber, serialNumber);
			Track(TrackingEventNames.EVDeleteLevelControl, parameters);
		}

	    /// <summary>
	    /// The count is stored as a JSON number, not as text.
	    /// </summary>
	    public void TrackNumberOfConnectedLevelControls(int count)
	    {
            var parameters = new Dictionary<string, object>();
            parameters.Add(TrackingEventParameters.Number, count);
            Track(TrackingEventNames.MDNumberConnectedLevelControls, parameters);
        }

		public void TrackMobileDeviceInfo(string manufacturer, string model, string systemName, string systemVersion, string appVersion, string appBuild)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add(TrackingEventParameters.Manufacturer, manufacturer);
			parameters.Add(TrackingEventParameters.Model, model);
			parameters.Add(TrackingEventParameters.SystemName, systemName);
			parameters.Add(TrackingEventParameters.SystemVersion, systemVersion);
			parameters.Add(TrackingEventParameters.AppVersion, appVersion);
			parameters.Add(TrackingEventParameters.AppBuild, appBuild);
			Track(TrackingEventNames.MDInfo, parameters);
		}

		/// <summary>
		/// The app's own bottle database version goes under App_FDB, kept apart from the per-unit
		/// FDB and LC_FDB keys.
		/// </summary>
		public void TrackMobileDeviceBottleDatabaseVersion(string bottleDatabaseVersion)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add(TrackingEventParameters.AppFDB, bottleDatabaseVersion);
			Track(TrackingEventNames.MDFDB, parameters);
		}

		/// <summary>
		/// Sends LC_Info when there is no previous device, or when DidValuesChange finds a
		/// difference; otherwise nothing is recorded. The database version is turned into a string
		/// for the FDB value.
		/// </summary>
		public void TrackLevelControlInfo(PairedTlcDevice newPairedTlcDevice, PairedTlcDevice oldPairedTlcDevice)
		{
			if (oldPairedTlcDevice == null || DidValuesChange(oldPairedTlcDevice, newPairedTlcDevice))
			{
				TrackLevelControlInfo(
					newPairedTlcDevice.SerialNumber,
					newPairedTlcDevice.SystemId,
					newPairedTlcDevice.HardwareVersion,
					newPairedTlcDevice.FirmwareVersion,
					newPairedTlcDevice.DatabaseVersion.ToString());
			}
		}

		/// <summary>
		/// Values are rescaled with double division before sending. A gas level of 75 becomes 0.75,
		/// 11500 grams become 11.5, a battery level of 80 becomes 0.8, and 35 tenths of a day
		/// become 3.5.
		/// </summary>
		public void TrackLevelControlMeasure(PairedTlcDevice pairedTlcDevice, int measureLimit, int measurementQuality, int remainingLifeInTenthOfADay, int rssi)
		{
			Task.Run(async () => 
			{
				double gasLevelP = pairedTlcDevice.GasLevelInPercent / 100.0;
				double gasLevelM = pairedTlcDevice.GasLevelInGram / 1000.0;
				double batteryLevel = pairedTlcDevice.BatteryLevel / 100.0;
				string temperature = pairedTlcDevice.Temperature.ToString();
				int bottleType = pairedTlcDevice.BottleType;
				double remaining = remainingLifeInTenthOfADay / 10.0;

                // Identity fields come from the cached device looked up by Id, while the measured
                // values above come from the passed object. The lookup runs inside the task, so
                // the caller is not held up.
                var tlcDevice = await _tlcDeviceDataService.GetTlcDevice(pairedTlcDevice.Id.ToString());
				TrackLevelControlMeasure(
					tlcDevice.SerialNumber,
					tlcDevice.FirmwareVersion,
					tlcDevice.DatabaseVersion.ToString(),
					gasLevelP, measureLimit, gasLevelM,
					batteryLevel, temperature, bottleType,
					remaining, measurementQuality, rssi);
			});
		}

		/// <summary>
		/// Builds the LC_Info parameters; the public overload above decides whether this is called.
		/// </summary>
		private void TrackLevelControlInfo(string serialNumber, string systemId, string hardwareVersion, string firmwareVersion, string bottleDatabaseVersion)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add(TrackingEventParameters.SerialNumber, serialNumber);
			parameters.Add(TrackingEventParameters.SystemId, systemId);
			parameters.Add(TrackingEventParameters.Hardware, hardwareVersion);
			parameters.Add(TrackingEventParameters.Firmware, firmwareVersion);
			parameters.Add(TrackingEventParameters.FDB, bottleDatabaseVersion);
			Track(TrackingEventNames.LCInfo, parameters);
		}

		/// <summary>
		/// Builds the LC_Measure parameters. measurementQuality and rssi are passed through as raw
		/// integers.
		/// </summary>
		private void TrackLevelControlMeasure(string serialNumber, string firmwareVersion, string bottleDatabaseVersion, double gasLevelP, int measureLimit, double gasLevelM, double batteryLevel, string temperature, int bottleType, double remaining, int measurementQuality, int rssi)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add(TrackingEventParameters.SerialNumber, serialNumber);
			parameters.Add(TrackingEventParameters.LcFirmware, firmwareVersion);
			parameters.Add(TrackingEventParameters.LcFDB, bottleDatabaseVersion);
			parameters.Add(TrackingEventParameters.GasLevelP, gasLevelP);
			parameters.Add(TrackingEventParameters.MeasureLimit, measureLimit);
			parameters.Add(TrackingEventParameters.GasLevelM, gasLevelM);
			parameters.Add(TrackingEventParameters.BatteryLevel, batteryLevel);
			parameters.Add(TrackingEventParameters.Temperature, temperature);
			parameters.Add(TrackingEventParameters.BottleType, bottleType);
			parameters.Add(TrackingEventParameters.Remaining, remaining);
			parameters.Add(TrackingEventParameters.MeasureQuality, measurementQuality);
			parameters.Add(TrackingEventParameters.Rssi, rssi);
			Track(TrackingEventNames.LCMeasure, parameters);
		}

		/// <summary>
		/// The shared path for every event: it builds a TrackingEvent and forwards it to the
		/// process service.
		/// </summary>
		private void Track(string eventName, Dictionary<string, object> parameters)
		{
			// The task is neither awaited nor stored, so the public tracking methods return at
			// once and never see its outcome.
			Task.Run(async () => 
			{
				// A device id must already be stored, because deviceId.Value below throws
				// InvalidOperationException when GetDeviceId yields null.
				var deviceId = await _trackingDataService.GetDeviceId();
				// Each call gets a new Guid, so calling twice with the same data records two
				// separate events.
				var eventId = Guid.NewGuid();
				string parameterJson = null;
				// Null parameters stay null instead of being serialized, since serializing null
				// would give the text "null".
				if (parameters != null)
				{
				    parameterJson = JsonConvert.SerializeObject(parameters);
				}
				// Reachability is sampled when the event is built, not when it is later sent.
				var reachable = await _reachabilityService.IsInternetConnectionAvailableAsync();
				var trackingEvent = new TrackingEvent(eventId, eventName, parameterJson, DateTime.UtcNow, deviceId.Value, reachable);
				await _trackingProcessService.TrackEvent(trackingEvent);
			});
		}

		/// <summary>
		/// Checks serial number, system id, hardware and firmware with Equals on the old device's
		/// values, then the database version with !=, and returns true at the first difference.
		/// Matching serial numbers with firmware 1.2 against 1.3 return true at the fourth check.
		/// The old device's compared values must be non-null.
		/// </summary>
		private bool DidValuesChange(PairedTlcDevice oldDevice, PairedTlcDevice newDevice)
		{
			if (!oldDevice.SerialNumber.Equals(newDevice.SerialNumber))
			{
				return true;
			}
			if (!oldDevice.SystemId.Equals(newDevice.SystemId))
			{
				return true;
			}
			if (!oldDevice.HardwareVersion.Equals(newDevice.HardwareVersion))
			{
				return true;
			}
			if (!oldDevice.FirmwareVersion.Equals(newDevice.FirmwareVersion))
			{
				return true;
			}
			if (oldDevice.DatabaseVersion != newDevice.DatabaseVersion)
			{
				return true;
			}
			return false;
		}
	}
}
