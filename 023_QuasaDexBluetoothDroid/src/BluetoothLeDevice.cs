using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using QuasaDex.Bluetooth.Core;

namespace QuasaDex.Bluetooth.Droid
{
	/// <summary>
	/// A device heard by the scan: its last advertisement and RSSI, and its GATT link while connected.
	/// Its id is made from its address, so it stays the same across scans and app starts.
	/// </summary>
	public class BluetoothLeDevice : IDevice
	{
		private readonly object _lock = new object();
		private readonly BluetoothDevice _nativeDevice;
		private byte[] _scanRecord = new byte[0];
		private GattConnection _connection;

		public BluetoothLeDevice(BluetoothDevice nativeDevice)
		{
			_nativeDevice = nativeDevice;
			Id = Guid.ParseExact("00000000-0000-0000-0000-" + nativeDevice.Address.Replace(":", ""), "D");
			AdvertisementRecords = new AdvertisementRecord[0];
		}

		public Guid Id { get; }

		public string Name => _nativeDevice.Name;

		public int? Rssi { get; private set; }

		public IEnumerable<AdvertisementRecord> AdvertisementRecords { get; private set; }

		internal DateTime LastSeen { get; set; }

		internal bool IsConnected
		{
			get
			{
				lock (_lock)
				{
					return _connection != null && _connection.IsConnected;
				}
			}
		}

		/// <summary>
		/// Takes a new advertisement; true when it or the RSSI differs from the last one.
		/// </summary>
		internal bool Update(int rssi, byte[] scanRecord)
		{
			var changed = Rssi != rssi || !((IStructuralEquatable)_scanRecord).Equals(scanRecord, StructuralComparisons.StructuralEqualityComparer);
			_scanRecord = scanRecord;
			Rssi = rssi;
			AdvertisementRecords = ParseAdvertisementRecords(scanRecord);
			return changed;
		}

		/// <summary>
		/// The AD structures of a scan record: length (type and data), type, data; a zero length ends them.
		/// </summary>
		private static IList<AdvertisementRecord> ParseAdvertisementRecords(byte[] scanRecord)
		{
			var records = new List<AdvertisementRecord>();
			var index = 0;
			while (index < scanRecord.Length)
			{
				int length = scanRecord[index];
				if (length == 0 || index + length >= scanRecord.Length)
				{
					break;
				}
				var data = new byte[length - 1];
				Array.Copy(scanRecord, index + 2, data, 0, length - 1);
				records.Add(new AdvertisementRecord((AdvertisementRecordType)scanRecord[index + 1], data));
				index += length + 1;
			}
			return records;
		}

		public Task<IEnumerable<IService>> GetServicesAsync()
		{
			GattConnection connection;
			lock (_lock)
			{
				connection = _connection;
			}
			if (connection == null || !connection.IsConnected)
			{
				return Task.FromException<IEnumerable<IService>>(new ServiceDiscoveryException("Not connected to " + Name));
			}
			return connection.GetServicesAsync();
		}

		/// <summary>
		/// Connects, unless connected or connecting (then it waits for that attempt); a disconnection
		/// under way is waited for first. Throws DeviceConnectionException when it fails.
		/// </summary>
		internal async Task ConnectAsync(Context context)
		{
			GattConnection previous;
			GattConnection connection;
			lock (_lock)
			{
				previous = _connection;
				if (previous != null && !previous.IsDisconnecting && !previous.Disconnected.IsCompleted)
				{
					connection = null;
				}
				else
				{
					connection = new GattConnection();
					_connection = connection;
				}
			}
			if (connection == null)
			{
				if (!await previous.Connected.ConfigureAwait(false))
				{
					throw new DeviceConnectionException("Could not connect to " + Name);
				}
				return;
			}
			if (previous != null)
			{
				await previous.Disconnected.ConfigureAwait(false);
			}
			await connection.ConnectAsync(_nativeDevice, context).ConfigureAwait(false);
		}

		internal Task DisconnectAsync()
		{
			GattConnection connection;
			lock (_lock)
			{
				connection = _connection;
			}
			return connection == null ? Task.CompletedTask : connection.DisconnectAsync();
		}
	}
}
