// Stand-in for a TLC gas-level sensor (the device, not to be had here): one sensor of the JSON
// settings file, also its state while it runs and the state the host keeps between runs.

namespace ZendaTra.TlcSensor
{
	/// <summary>
	/// A sensor as the JSON file gives it (names case-insensitive). Only address is required.
	/// </summary>
	public class SensorSettings
	{
		/// <summary>What the host's commands call it; default the address.</summary>
		public string Id { get; set; }

		/// <summary>"AA:BB:CC:DD:EE:FF"; the app's device id is made from it.</summary>
		public string Address { get; set; }

		/// <summary>Up to 12 ASCII characters.</summary>
		public string Name { get; set; } = "";

		/// <summary>Waiting to be paired (unconfigured); ends when a configuration is stored.</summary>
		public bool PairingMode { get; set; }

		/// <summary>Its password, as text; an empty one is a sensor whose password was never set.</summary>
		public string Password { get; set; } = "";

		/// <summary>Gas level, percent.</summary>
		public int Level { get; set; }

		/// <summary>Grams of gas a full bottle holds; the gas mass is this times Level.</summary>
		public int BottleWeight { get; set; }

		public int Battery { get; set; } = 100;

		/// <summary>Degrees Celsius.</summary>
		public int Temperature { get; set; } = 20;

		/// <summary>0: not configured.</summary>
		public int BottleType { get; set; }

		/// <summary>Of a custom bottle: 1 propane, 0 butane.</summary>
		public int GasType { get; set; }

		/// <summary>The bottle database's version the configuration came from.</summary>
		public int DatabaseVersion { get; set; }

		public string Serial { get; set; } = "";

		/// <summary>Hex bytes, e.g. "01-23-45-67-89-AB-CD-EF".</summary>
		public string SystemId { get; set; } = "";

		public string Firmware { get; set; } = "1.0";

		public string Hardware { get; set; } = "1.0";

		/// <summary>Signal strength at the phone, dBm.</summary>
		public int Rssi { get; set; } = -55;

		/// <summary>Switched on and in range.</summary>
		public bool On { get; set; } = true;
	}
}
