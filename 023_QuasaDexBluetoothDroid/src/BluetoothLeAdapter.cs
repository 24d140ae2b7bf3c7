using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuasaDex.Bluetooth.Core;

namespace QuasaDex.Bluetooth.Droid
{
	/// <summary>
	/// Scanning and connecting. The radio has no LE scanner or GATT yet: a scan finds no device and a
	/// connection fails.
	/// </summary>
	public class BluetoothLeAdapter : IAdapter
	{
#pragma warning disable 67 // Raised once the radio scans.
		public event EventHandler<DeviceEventArgs> DeviceDiscovered;

		public event EventHandler<DeviceEventArgs> DeviceDisappeared;

		public event EventHandler<DeviceEventArgs> DeviceUpdated;
#pragma warning restore 67

		public IEnumerable<IDevice> DiscoveredDevices => new IDevice[0];

		public void StartScanningForDevices(Func<IDevice, bool> deviceFilter, bool allowDuplicates)
		{
		}

		public void StopScan()
		{
		}

		public Task ConnectToDeviceAsync(IDevice device)
		{
			return Task.FromException(new DeviceConnectionException("Cannot connect to " + device.Name + ": no GATT on this radio"));
		}

		public Task DisconnectDeviceAsync(IDevice device)
		{
			return Task.CompletedTask;
		}
	}
}
