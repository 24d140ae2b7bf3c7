// Stand-in for the air around a phone (Android's Bluetooth stack, not to be had here): the simulated
// Bluetooth LE peripherals of the host's settings advertise to the app's scans and answer its GATT
// links. The peripherals are the host's own objects (ISimulatedPeripheral); the stand-in knows nothing
// of what they are.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;

namespace Android.Hosting
{
	/// <summary>
	/// A Bluetooth LE device near the phone (HostSettings.Peripherals). The radio reads it from its own
	/// thread, so its members must be safe to call from any thread.
	/// </summary>
	public interface ISimulatedPeripheral
	{
		/// <summary>"AA:BB:CC:DD:EE:FF".</summary>
		string Address { get; }

		string Name { get; }

		/// <summary>Signal strength at the phone, dBm.</summary>
		int Rssi { get; }

		/// <summary>False when switched off or out of range: it neither advertises nor accepts links.</summary>
		bool IsOn { get; }

		/// <summary>What it advertises now: AD structures (length, type, data), the scan record's bytes.</summary>
		byte[] Advertisement { get; }

		/// <summary>Its GATT services, each with the UUIDs of its characteristics.</summary>
		IReadOnlyDictionary<Guid, Guid[]> Services { get; }

		/// <summary>Accepts a GATT link, with its own state; null refuses it.</summary>
		ISimulatedConnection Connect();
	}

	/// <summary>One GATT link to a peripheral, called on the radio's binder thread.</summary>
	public interface ISimulatedConnection
	{
		/// <summary>The characteristic's value; null fails the read.</summary>
		byte[] Read(Guid service, Guid characteristic);

		/// <summary>False fails the write.</summary>
		bool Write(Guid service, Guid characteristic, byte[] value);

		/// <summary>The link is gone (the phone let go, Bluetooth went off or the peripheral went off).</summary>
		void Disconnect();
	}

	/// <summary>
	/// The radio: while a scan or a link is open it wakes every AdvertisingIntervalMillis on its
	/// binder thread; each peripheral that is on advertises to every scan, and a link whose peripheral
	/// went off (or Bluetooth did) is lost. GATT operations run on the same thread.
	/// </summary>
	internal static class Radio
	{
		public const int AdvertisingIntervalMillis = 200;

		/// <summary>How long a connection to a peripheral that does not answer takes to fail (a phone takes ~30 s).</summary>
		public const int ConnectTimeoutMillis = 1000;

		private static readonly object Lock = new object();
		private static readonly Looper Binder = new Looper("binder");
		private static readonly Dictionary<ScanCallback, Looper> Scans = new Dictionary<ScanCallback, Looper>();
		private static readonly List<BluetoothGatt> Links = new List<BluetoothGatt>();
		private static bool _awake;

		public static void Post(Action action, long delayMillis = 0) => Binder.Post(action, delayMillis);

		public static void StartScan(ScanCallback callback)
		{
			lock (Lock)
			{
				if (!BluetoothAdapter.DefaultAdapter.IsEnabled || Scans.ContainsKey(callback))
				{
					return;
				}
				Scans[callback] = Looper.MainLooper;
				Wake();
			}
		}

		public static void StopScan(ScanCallback callback)
		{
			lock (Lock)
			{
				Scans.Remove(callback);
			}
		}

		public static void AddLink(BluetoothGatt gatt)
		{
			lock (Lock)
			{
				Links.Add(gatt);
				Wake();
			}
		}

		public static void RemoveLink(BluetoothGatt gatt)
		{
			lock (Lock)
			{
				Links.Remove(gatt);
			}
		}

		/// <summary>Bluetooth went off: scans end, links are lost.</summary>
		public static void PowerOff()
		{
			lock (Lock)
			{
				Scans.Clear();
			}
			Post(() => Tick(false));
		}

		/// <summary>A new app (or none): scans end, links are let go without a word.</summary>
		public static void Reset()
		{
			List<BluetoothGatt> links;
			lock (Lock)
			{
				Scans.Clear();
				links = Links.ToList();
			}
			foreach (var link in links)
			{
				link.Close();
			}
		}

		private static void Wake()
		{
			if (!_awake)
			{
				_awake = true;
				Post(() => Tick(true));
			}
		}

		private static void Tick(bool again)
		{
			KeyValuePair<ScanCallback, Looper>[] scans;
			BluetoothGatt[] links;
			lock (Lock)
			{
				scans = Scans.ToArray();
				links = Links.ToArray();
				if (again && scans.Length == 0 && links.Length == 0)
				{
					_awake = false;
					return;
				}
			}
			var peripherals = Peripherals();
			var bluetoothOn = BluetoothAdapter.DefaultAdapter.IsEnabled;
			foreach (var link in links.Where(l => l.IsConnected && (!bluetoothOn || !l.Device.Peripheral.IsOn)))
			{
				link.Drop(GattStatus.Failure);
			}
			foreach (var peripheral in peripherals.Where(p => p.IsOn))
			{
				var result = new ScanResult(new BluetoothDevice(peripheral), peripheral.Rssi, new ScanRecord(peripheral.Advertisement));
				foreach (var scan in scans)
				{
					scan.Value?.Post(() => Deliver(scan.Key, result), 0);
				}
			}
			if (again)
			{
				Post(() => Tick(true), AdvertisingIntervalMillis);
			}
		}

		private static ISimulatedPeripheral[] Peripherals()
		{
			var peripherals = AppRuntime.Settings.Peripherals;
			lock (peripherals)
			{
				return peripherals.ToArray();
			}
		}

		/// <summary>On the main looper, while the scan is still on (and, on Android 6 to 11, may hear anything).</summary>
		private static void Deliver(ScanCallback callback, ScanResult result)
		{
			lock (Lock)
			{
				if (!Scans.ContainsKey(callback))
				{
					return;
				}
			}
			// On API 23 to 30 (here 28) a scan finds nothing without location on and a location permission.
			if (!(AppRuntime.Settings.LocationEnabled && (AppRuntime.GrantedPermissions.Contains(Manifest.Permission.AccessCoarseLocation)
				|| AppRuntime.GrantedPermissions.Contains(Manifest.Permission.AccessFineLocation))))
			{
				return;
			}
			callback.OnScanResult(ScanCallbackType.AllMatches, result);
		}
	}
}
