// Stand-in for a TLC gas-level sensor (the device, not to be had here): a simulated Bluetooth LE
// peripheral for the Android stand-in's radio, after the sensor protocol (shared notes, 004-core
// section 6). It advertises its name and its readings encrypted with its password, and serves the
// Mireto and Device Information services: a GATT link keeps one RC4 stream for its encrypted writes
// and measurement reads; a stored configuration is what it then advertises and measures, and the
// host keeps it for the next run (Save, Load).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendaTra.Core;
using ZendaTra.Core.Services;

namespace ZendaTra.TlcSensor
{
	public class Sensor : ISimulatedPeripheral
	{
		private static readonly Guid MiretoService = MiretoUuid(0x01);
		private static readonly Guid MeasurementData = MiretoUuid(0x10);
		private static readonly Guid DeviceName = MiretoUuid(0x12);
		private static readonly Guid BottleTypeData = MiretoUuid(0x13);
		private static readonly Guid Height = MiretoUuid(0x14);
		private static readonly Guid Volume = MiretoUuid(0x15);
		private static readonly Guid Velocity = MiretoUuid(0x16);
		private static readonly Guid StoreNv = MiretoUuid(0x17);
		private static readonly Guid Password = MiretoUuid(0x19);
		private static readonly Guid Density = MiretoUuid(0x1A);
		private static readonly Guid DeviceInformationService = BluetoothUuid(0x180A);
		private static readonly Guid SystemId = BluetoothUuid(0x2A23);
		private static readonly Guid SerialNumber = BluetoothUuid(0x2A25);
		private static readonly Guid FirmwareRevision = BluetoothUuid(0x2A26);
		private static readonly Guid HardwareRevision = BluetoothUuid(0x2A27);

		/// <summary>The configuration characteristics, written RC4-encrypted, and their lengths.</summary>
		private static readonly Dictionary<Guid, int> EncryptedWrites = new Dictionary<Guid, int>
		{
			{ DeviceName, 12 }, { BottleTypeData, 6 }, { Height, 20 }, { Volume, 20 }, { Velocity, 10 }, { Density, 10 }
		};

		private static readonly IReadOnlyDictionary<Guid, Guid[]> GattServices = new Dictionary<Guid, Guid[]>
		{
			{ DeviceInformationService, new[] { SystemId, SerialNumber, FirmwareRevision, HardwareRevision } },
			{ MiretoService, new[] { MeasurementData, DeviceName, BottleTypeData, Height, Volume, Velocity, StoreNv, Password, Density } }
		};

		private const byte MeasurementQualityGood = 3;

		private readonly object _lock = new object();
		private readonly SensorSettings _state;
		private readonly Random _random = new Random();
		private byte[] _advertisement;

		public Sensor(SensorSettings settings)
		{
			_state = settings;
			Advertise();
		}

		/// <summary>
		/// The sensors of a JSON file: an array of SensorSettings. What a sensor kept in the state file
		/// (Save) takes the place of its values in the file.
		/// </summary>
		public static IList<Sensor> Load(string file, string stateFile)
		{
			var kept = File.Exists(stateFile) ? Read(stateFile).Select(s => new Sensor(s)).ToList() : new List<Sensor>();
			return Read(file).Select(s => new Sensor(s)).Select(s => kept.FirstOrDefault(k => k.Id == s.Id) ?? s).ToList();
		}

		/// <summary>Keeps the sensors' state in a JSON file, as their memory keeps it across runs.</summary>
		public static void Save(IEnumerable<Sensor> sensors, string stateFile)
		{
			File.WriteAllText(stateFile, JsonConvert.SerializeObject(sensors.Select(s => s.Get(() => JObject.FromObject(s._state))), Formatting.Indented));
		}

		private static List<SensorSettings> Read(string file) => JsonConvert.DeserializeObject<List<SensorSettings>>(File.ReadAllText(file));

		/// <summary>Raised when the sensor has stored a configuration in its memory.</summary>
		public event EventHandler Stored;

		public string Id => _state.Id ?? _state.Address;

		public string Address => _state.Address;

		public string Name => Get(() => _state.Name);

		public bool IsInPairingMode => Get(() => _state.PairingMode);

		public int BottleType => Get(() => _state.BottleType);

		public int BottleWeight => Get(() => _state.BottleWeight);

		/// <summary>How many GATT links it has accepted.</summary>
		public int ConnectionCount { get; private set; }

		public int Rssi
		{
			get => Get(() => _state.Rssi);
			set => Change(() => _state.Rssi = value);
		}

		public bool IsOn
		{
			get => Get(() => _state.On);
			set => Change(() => _state.On = value);
		}

		public int Level
		{
			get => Get(() => _state.Level);
			set => Change(() => _state.Level = value);
		}

		public int Battery
		{
			get => Get(() => _state.Battery);
			set => Change(() => _state.Battery = value);
		}

		public byte[] Advertisement => Get(() => _advertisement);

		public IReadOnlyDictionary<Guid, Guid[]> Services => GattServices;

		public ISimulatedConnection Connect()
		{
			lock (_lock)
			{
				if (!_state.On)
				{
					return null;
				}
				ConnectionCount++;
				return new Link(this, PasswordBytes());
			}
		}

		private static Guid MiretoUuid(int number) => new Guid("22BFA6" + number.ToString("X2") + "-6AFE-4CC5-B3FF-3E140BAEDEB6");

		private static Guid BluetoothUuid(int number) => new Guid("0000" + number.ToString("X4") + "-0000-1000-8000-00805F9B34FB");

		private T Get<T>(Func<T> read)
		{
			lock (_lock)
			{
				return read();
			}
		}

		private void Change(Action change)
		{
			lock (_lock)
			{
				change();
				Advertise();
			}
		}

		private static bool Serves(Guid service, Guid characteristic)
		{
			Guid[] characteristics;
			return GattServices.TryGetValue(service, out characteristics) && characteristics.Contains(characteristic);
		}

		private byte[] PasswordBytes() => Encoding.ASCII.GetBytes(_state.Password ?? "");

		/// <summary>
		/// New advertisement with a new salt: flags; complete local name 0x54, 0xEF, name; manufacturer
		/// data: pairing flag, salt, 8 bytes of readings encrypted with the password's key whose byte 3
		/// is the salt XOR 0x54.
		/// </summary>
		private void Advertise()
		{
			var salt = (byte)_random.Next(256);
			var name = Encoding.ASCII.GetBytes(_state.Name ?? "");
			var manufacturerData = new byte[10];
			manufacturerData[0] = (byte)(_state.PairingMode ? 1 : 0);
			manufacturerData[1] = salt;
			var password = PasswordBytes();
			if (password.Length >= 4)
			{
				var key = PasswordUtils.TransformPasswordForEncryption(password);
				key[3] = PasswordUtils.XorByte(salt, 0x54);
				var rc4 = new Rc4EncryptionService();
				rc4.Initalize(key);
				Array.Copy(rc4.Encrypt(Readings(true)), 0, manufacturerData, 2, 8);
			}
			var advertisement = new List<byte> { 2, 0x01, 0x06, (byte)(name.Length + 3), 0x09, 0x54, 0xEF };
			advertisement.AddRange(name);
			advertisement.Add(11);
			advertisement.Add(0xFF);
			advertisement.AddRange(manufacturerData);
			_advertisement = advertisement.ToArray();
		}

		/// <summary>
		/// Percent, gas mass in 100 g (LE), battery, temperature, bottle type; then the advertisement
		/// has the remaining life (0.1 days, 14 bits) with the quality in the top two bits, the
		/// measurement a spare byte and the status byte (quality in bits 6 and 7).
		/// </summary>
		private byte[] Readings(bool forAdvertisement)
		{
			var mass = _state.BottleWeight * _state.Level / 100 / 100;
			var readings = new List<byte> { (byte)_state.Level, (byte)mass, (byte)(mass >> 8), (byte)_state.Battery, (byte)_state.Temperature };
			readings.AddRange(forAdvertisement
				? new byte[] { (byte)_state.BottleType, 0, MeasurementQualityGood << 6 }
				: new byte[] { 0, MeasurementQualityGood << 6 });
			return readings.ToArray();
		}

		private byte[] Read(Link link, Guid service, Guid characteristic)
		{
			lock (_lock)
			{
				if (!_state.On || !Serves(service, characteristic))
				{
					return null;
				}
				if (characteristic == Password)
				{
					return PasswordBytes();
				}
				if (characteristic == MeasurementData)
				{
					return link.Stream?.Encrypt(Readings(false));
				}
				if (characteristic == SystemId)
				{
					return (_state.SystemId ?? "").Split(new[] { '-', ':', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
				}
				var text = characteristic == SerialNumber ? _state.Serial
					: characteristic == FirmwareRevision ? _state.Firmware
					: characteristic == HardwareRevision ? _state.Hardware
					: null;
				return text == null ? null : Encoding.UTF8.GetBytes(text);
			}
		}

		private bool Write(Link link, Guid service, Guid characteristic, byte[] value)
		{
			var written = Get(() => Apply(link, service, characteristic, value));
			if (written && characteristic == StoreNv && value[0] == 1)
			{
				Stored?.Invoke(this, EventArgs.Empty);
			}
			return written;
		}

		private bool Apply(Link link, Guid service, Guid characteristic, byte[] value)
		{
			if (!_state.On || !Serves(service, characteristic))
			{
				return false;
			}
			if (characteristic == StoreNv)
			{
				return value.Length == 1 && RunCommand(link, value[0]);
			}
			int length;
			if (!EncryptedWrites.TryGetValue(characteristic, out length) || link.Stream == null || value.Length != length)
			{
				return false;
			}
			link.Written[characteristic] = link.Stream.Decrypt(value);
			return true;
		}

		/// <summary>1 stores the configuration written on this link, 2 measures, 3 initialises the measurement.</summary>
		private bool RunCommand(Link link, byte command)
		{
			switch (command)
			{
				case 1:
					byte[] written;
					if (link.Written.TryGetValue(DeviceName, out written))
					{
						_state.Name = Encoding.ASCII.GetString(written).TrimEnd('\0');
					}
					if (link.Written.TryGetValue(BottleTypeData, out written))
					{
						_state.BottleType = written[0];
						_state.BottleWeight = (written[1] | written[2] << 8) * 100;
						_state.DatabaseVersion = written[3];
						_state.GasType = written[4];
						if (written[5] > 0)
						{
							_state.Level = written[5];
						}
					}
					link.Written.Clear();
					_state.PairingMode = false;
					Advertise();
					return true;
				case 2:
					Advertise();
					return true;
				case 3:
					return true;
				default:
					return false;
			}
		}

		private sealed class Link : ISimulatedConnection
		{
			private readonly Sensor _sensor;

			public Link(Sensor sensor, byte[] password)
			{
				_sensor = sensor;
				if (password.Length > 0)
				{
					Stream = new Rc4EncryptionService();
					Stream.Initalize(PasswordUtils.TransformPasswordForEncryption(password));
				}
			}

			/// <summary>The link's RC4 stream: every encrypted write and measurement read goes on from where the last one ended.</summary>
			public Rc4EncryptionService Stream { get; }

			public Dictionary<Guid, byte[]> Written { get; } = new Dictionary<Guid, byte[]>();

			public byte[] Read(Guid service, Guid characteristic) => _sensor.Read(this, service, characteristic);

			public bool Write(Guid service, Guid characteristic, byte[] value) => _sensor.Write(this, service, characteristic, value);

			public void Disconnect()
			{
			}
		}
	}
}
