/*
 * Keys for the parameter dictionaries that TrackingService serializes to JSON. They are written
 * into the data verbatim, so renaming a value changes the recorded data. The same fact can use
 * different keys in different events. Firmware is FW in add, save-config and LC_Info events but
 * LC_FW in measurements. The bottle database version is FDB in LC_Info, LC_FDB in measurements,
 * and App_FDB for the phone.
 */
using System;

namespace ZendaTra.Core
{
	public static class TrackingEventParameters
	{
		public const string Tracking = "tracking";
		public const string Result = "result";
		public const string FailedRetries = "failedRetries";
		public const string Firmware = "FW"; // also LC
		public const string Action = "action";
		public const string Number = "number";
		public const string AppFDB = "App_FDB";
		public const string Manufacturer = "manufacturer";
		public const string Model = "model";
		public const string SystemName = "systemName";
		public const string SystemVersion = "systemVersion";
		public const string AppVersion = "appVersion";
		public const string AppBuild = "appBuild";
		public const string FDB = "FDB"; // also LC
		public const string Hardware = "HW"; // also LC
		public const string SerialNumber = "Serialnr"; // also LC
		public const string SystemId = "SystemID";
		public const string LcFirmware = "LC_FW";
		public const string GasLevelP = "GasLevel_P";
		public const string MeasureLimit = "MeasureLimit";
		public const string GasLevelM = "GasLevel_M";
		public const string BatteryLevel = "BattLevel";
		public const string Temperature = "Temp";
		public const string BottleType = "BottleType";
		public const string Remaining = "Remaining";
		public const string MeasureQuality = "MeasureQuality";
		public const string Rssi = "RSSI";
		public const string LcFDB = "LC_FDB";
	}
}
