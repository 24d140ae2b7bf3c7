// Stand-in for Xamarin.Android's Android.Bluetooth and Android.Bluetooth.LE (Mono.Android, not to be had
// here), plain and headless: the Bluetooth LE members the app's Bluetooth plugin uses. The radio
// (Hosting/Radio.cs) carries them to the simulated peripherals of the host's settings: scan results
// come on the main looper, GATT callbacks on a binder thread, as on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Hosting;
using Java.Util;

namespace Android.Bluetooth
{
	public enum GattStatus
	{
		Success = 0,
		ReadNotPermitted = 2,
		WriteNotPermitted = 3,
		Failure = 257
	}

	public enum ProfileState
	{
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3
	}

	/// <summary>The system service (Context.BluetoothService) that hands out the phone's adapter.</summary>
	public sealed class BluetoothManager : Java.Lang.Object
	{
		internal BluetoothManager()
		{
		}

		public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
	}

	/// <summary>A remote device, as a scan result names it; equal to another of the same address.</summary>
	public sealed class BluetoothDevice : Java.Lang.Object
	{
		internal BluetoothDevice(ISimulatedPeripheral peripheral)
		{
			Peripheral = peripheral;
		}

		internal ISimulatedPeripheral Peripheral { get; }

		public string Address => Peripheral.Address;

		public string Name => Peripheral.Name;

		/// <summary>
		/// Starts connecting; the callback hears of the outcome on a binder thread. Null while
		/// Bluetooth is off. A device that does not answer fails after Radio.ConnectTimeoutMillis.
		/// </summary>
		public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
		{
			if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
			{
				return null;
			}
			var gatt = new BluetoothGatt(this, callback);
			gatt.StartConnecting();
			return gatt;
		}

		public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;

		public override int GetHashCode() => Address.GetHashCode();
	}

	public abstract class BluetoothGattCallback : Java.Lang.Object
	{
		public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
		{
		}

		public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
		{
		}

		public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
		}

		public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
		}
	}

	public sealed class BluetoothGattService : Java.Lang.Object
	{
		internal BluetoothGattService(Guid uuid, IEnumerable<Guid> characteristics)
		{
			Uuid = new UUID(uuid);
			Characteristics = characteristics.Select(c => new BluetoothGattCharacteristic(this, c)).ToList();
		}

		public UUID Uuid { get; }

		public IList<BluetoothGattCharacteristic> Characteristics { get; }

		public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
	}

	public sealed class BluetoothGattCharacteristic : Java.Lang.Object
	{
		private byte[] _value;

		internal BluetoothGattCharacteristic(BluetoothGattService service, Guid uuid)
		{
			Service = service;
			Uuid = new UUID(uuid);
		}

		public UUID Uuid { get; }

		public BluetoothGattService Service { get; }

		/// <summary>The value last read, or set for the next write.</summary>
		public byte[] GetValue()
		{
			lock (this)
			{
				return _value == null ? null : (byte[])_value.Clone();
			}
		}

		public bool SetValue(byte[] value)
		{
			lock (this)
			{
				_value = value == null ? null : (byte[])value.Clone();
			}
			return true;
		}
	}

	/// <summary>
	/// One GATT client link to a remote device. One operation at a time: while discovery, a read or
	/// a write is under way, another returns false. Every outcome comes to the callback on the
	/// binder thread; after Close no more do.
	/// </summary>
	public sealed class BluetoothGatt : Java.Lang.Object
	{
		private readonly object _lock = new object();
		private BluetoothGattCallback _callback;
		private ISimulatedConnection _link;
		private ProfileState _state = ProfileState.Connecting;
		private bool _busy;
		private IList<BluetoothGattService> _services = new List<BluetoothGattService>();

		internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
		{
			Device = device;
			_callback = callback;
		}

		public BluetoothDevice Device { get; }

		/// <summary>The services found by the last DiscoverServices.</summary>
		public IList<BluetoothGattService> Services
		{
			get
			{
				lock (_lock)
				{
					return _services.ToList();
				}
			}
		}

		internal bool IsConnected
		{
			get
			{
				lock (_lock)
				{
					return _state == ProfileState.Connected;
				}
			}
		}

		private BluetoothGattCallback Callback
		{
			get
			{
				lock (_lock)
				{
					return _callback;
				}
			}
		}

		internal void StartConnecting()
		{
			Radio.AddLink(this);
			Radio.Post(() =>
			{
				ISimulatedConnection link = null;
				if (BluetoothAdapter.DefaultAdapter.IsEnabled && Device.Peripheral.IsOn)
				{
					link = Device.Peripheral.Connect();
				}
				lock (_lock)
				{
					if (_state != ProfileState.Connecting)
					{
						link?.Disconnect();
						return;
					}
					_link = link;
					if (link != null)
					{
						_state = ProfileState.Connected;
					}
				}
				if (link == null)
				{
					Radio.Post(() => Drop(GattStatus.Failure), Radio.ConnectTimeoutMillis);
					return;
				}
				Callback?.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
			});
		}

		public bool DiscoverServices() => Start(() =>
		{
			var services = Device.Peripheral.Services.Select(s => new BluetoothGattService(s.Key, s.Value)).ToList();
			lock (_lock)
			{
				_services = services;
			}
			return () => Callback?.OnServicesDiscovered(this, GattStatus.Success);
		});

		public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) => Start(() =>
		{
			var value = Link(link => link.Read(Guid.Parse(characteristic.Service.Uuid.ToString()), Guid.Parse(characteristic.Uuid.ToString())));
			if (value != null)
			{
				characteristic.SetValue(value);
			}
			return () => Callback?.OnCharacteristicRead(this, characteristic, value != null ? GattStatus.Success : GattStatus.ReadNotPermitted);
		});

		public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			var value = characteristic.GetValue() ?? new byte[0];
			return Start(() =>
			{
				var written = Link(link => link.Write(Guid.Parse(characteristic.Service.Uuid.ToString()), Guid.Parse(characteristic.Uuid.ToString()), value));
				return () => Callback?.OnCharacteristicWrite(this, characteristic, written ? GattStatus.Success : GattStatus.WriteNotPermitted);
			});
		}

		/// <summary>Ends the link; the callback hears Disconnected.</summary>
		public void Disconnect()
		{
			lock (_lock)
			{
				if (_state == ProfileState.Disconnected || _state == ProfileState.Disconnecting)
				{
					return;
				}
				_state = ProfileState.Disconnecting;
			}
			Radio.Post(() => Drop(GattStatus.Success));
		}

		/// <summary>Lets the link go: the callback hears nothing more.</summary>
		public void Close()
		{
			lock (_lock)
			{
				_callback = null;
			}
			Radio.Post(() => Drop(GattStatus.Success));
		}

		/// <summary>The link is gone (asked for, lost or never made); on the binder thread.</summary>
		internal void Drop(GattStatus status)
		{
			ISimulatedConnection link;
			lock (_lock)
			{
				if (_state == ProfileState.Disconnected)
				{
					return;
				}
				_state = ProfileState.Disconnected;
				_busy = false;
				link = _link;
				_link = null;
			}
			link?.Disconnect();
			Radio.RemoveLink(this);
			Callback?.OnConnectionStateChange(this, status, ProfileState.Disconnected);
		}

		private T Link<T>(Func<ISimulatedConnection, T> operation)
		{
			ISimulatedConnection link;
			lock (_lock)
			{
				link = _link;
			}
			try
			{
				return link == null ? default(T) : operation(link);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Peripheral " + Device.Address + " failed: " + e.Message);
				return default(T);
			}
		}

		/// <summary>Starts an operation on the binder thread; its result then goes to the callback.</summary>
		private bool Start(Func<Action> operation)
		{
			lock (_lock)
			{
				if (_state != ProfileState.Connected || _busy)
				{
					return false;
				}
				_busy = true;
			}
			Radio.Post(() =>
			{
				if (!IsConnected)
				{
					return;
				}
				var callback = operation();
				lock (_lock)
				{
					_busy = false;
					if (_state != ProfileState.Connected)
					{
						return;
					}
				}
				callback();
			});
			return true;
		}
	}
}

namespace Android.Bluetooth.LE
{
	public enum ScanCallbackType
	{
		AllMatches = 1
	}

	public abstract class ScanCallback : Java.Lang.Object
	{
		public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
		{
		}
	}

	/// <summary>
	/// Scans for advertising peripherals: every advertisement heard (one per peripheral each
	/// Radio.AdvertisingIntervalMillis) comes to the callback on the main looper. On Android 6 to 11
	/// nothing is heard without location on and a location permission. Bluetooth off ends the scans.
	/// </summary>
	public sealed class BluetoothLeScanner : Java.Lang.Object
	{
		internal BluetoothLeScanner()
		{
		}

		public void StartScan(ScanCallback callback) => Radio.StartScan(callback);

		public void StopScan(ScanCallback callback) => Radio.StopScan(callback);
	}

	public sealed class ScanResult : Java.Lang.Object
	{
		internal ScanResult(BluetoothDevice device, int rssi, ScanRecord scanRecord)
		{
			Device = device;
			Rssi = rssi;
			ScanRecord = scanRecord;
		}

		public BluetoothDevice Device { get; }

		public int Rssi { get; }

		public ScanRecord ScanRecord { get; }
	}

	/// <summary>The advertisement's bytes: AD structures (length, type, data).</summary>
	public sealed class ScanRecord : Java.Lang.Object
	{
		private readonly byte[] _bytes;

		internal ScanRecord(byte[] bytes)
		{
			_bytes = bytes ?? new byte[0];
		}

		public byte[] GetBytes() => (byte[])_bytes.Clone();
	}
}

namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		private readonly Guid _value;

		internal UUID(Guid value)
		{
			_value = value;
		}

		public static UUID FromString(string name) => new UUID(Guid.Parse(name));

		public override string ToString() => _value.ToString("D");

		public override bool Equals(object obj) => obj is UUID other && other._value == _value;

		public override int GetHashCode() => _value.GetHashCode();
	}
}
