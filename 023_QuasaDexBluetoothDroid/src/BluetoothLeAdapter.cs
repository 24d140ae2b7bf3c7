/*
 * Runs LE scans for the shared code and tracks which devices are present. Starting a scan stops
 * the previous one, hands a fresh LeScanCallback to the scanner and posts a repeating
 * disappearance check on a main-looper handler. Scan results arrive through OnScanResult, which
 * drops any that are not from the current callback. All device lists and scan settings are guarded
 * by _lock, and events are raised only after it is released. Connecting and disconnecting go
 * straight to the device object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using QuasaDex.Bluetooth.Core;

namespace QuasaDex.Bluetooth.Droid
{
	/// <summary>
	/// Scanning and connecting on the phone's LE scanner and GATT. A scan reports each device the
	/// filter accepts once as discovered, then as updated when its advertisement or RSSI changes (or
	/// on every advertisement with allowDuplicates), and as disappeared once it has not been heard
	/// for DisappearAfterMillis. Discovered devices stay known after the scan stops, so they can be
	/// connected to.
	/// </summary>
	public class BluetoothLeAdapter : IAdapter
	{
		private const int DisappearAfterMillis = 3000;
		private const int DisappearCheckMillis = 500;

		private readonly object _lock = new object();
		private readonly Context _context;
		private readonly BluetoothAdapter _bluetoothAdapter;
		/// <summary>
		/// Every device ever heard, keyed by address, whether the filter accepted it or not;
		/// entries are never removed, so a device keeps the same object across scans.
		/// </summary>
		private readonly Dictionary<string, BluetoothLeDevice> _knownDevices = new Dictionary<string, BluetoothLeDevice>();
		private readonly List<BluetoothLeDevice> _discoveredDevices = new List<BluetoothLeDevice>();
		/// <summary>
		/// Devices reported since this scan began, so each device's first result in a scan is
		/// reported even if nothing changed.
		/// </summary>
		private readonly HashSet<BluetoothLeDevice> _reportedInThisScan = new HashSet<BluetoothLeDevice>();
		private readonly Action _checkForDisappearedDevices;
		private Handler _handler;
		private ScanCallback _scanCallback;
		private Func<IDevice, bool> _deviceFilter;
		private bool _allowDuplicates;

		public BluetoothLeAdapter(Context context, BluetoothAdapter bluetoothAdapter)
		{
			_context = context;
			_bluetoothAdapter = bluetoothAdapter;
			_checkForDisappearedDevices = CheckForDisappearedDevices;
		}

		public event EventHandler<DeviceEventArgs> DeviceDiscovered;

		public event EventHandler<DeviceEventArgs> DeviceDisappeared;

		public event EventHandler<DeviceEventArgs> DeviceUpdated;

		public IEnumerable<IDevice> DiscoveredDevices
		{
			get
			{
				lock (_lock)
				{
					return _discoveredDevices.ToList();
				}
			}
		}

		public void StartScanningForDevices(Func<IDevice, bool> deviceFilter, bool allowDuplicates)
		{
			StopScan();
			// Without an enabled adapter there is no scanner and no scan starts; the previous scan
			// has already been stopped.
			var scanner = _bluetoothAdapter != null && _bluetoothAdapter.IsEnabled ? _bluetoothAdapter.BluetoothLeScanner : null;
			if (scanner == null)
			{
				return;
			}
			var callback = new LeScanCallback(this);
			lock (_lock)
			{
				_deviceFilter = deviceFilter;
				_allowDuplicates = allowDuplicates;
				_reportedInThisScan.Clear();
				foreach (var device in _discoveredDevices)
				{
					// Gives devices from an earlier scan a fresh DisappearAfterMillis (3000 ms) to
					// be heard again before the check reports them gone.
					device.LastSeen = DateTime.UtcNow;
				}
				_scanCallback = callback;
				_handler = _handler ?? new Handler(Looper.MainLooper);
			}
			scanner.StartScan(callback);
			_handler.PostDelayed(_checkForDisappearedDevices, DisappearCheckMillis);
		}

		public void StopScan()
		{
			ScanCallback callback;
			lock (_lock)
			{
				callback = _scanCallback;
				_scanCallback = null;
			}
			if (callback == null)
			{
				return;
			}
			_handler.RemoveCallbacks(_checkForDisappearedDevices);
			_bluetoothAdapter.BluetoothLeScanner?.StopScan(callback);
		}

		public async Task ConnectToDeviceAsync(IDevice device)
		{
			await ((BluetoothLeDevice)device).ConnectAsync(_context).ConfigureAwait(false);
		}

		public Task DisconnectDeviceAsync(IDevice device)
		{
			return ((BluetoothLeDevice)device).DisconnectAsync();
		}

		private void OnScanResult(ScanCallback callback, ScanResult result)
		{
			BluetoothLeDevice device;
			bool isNew;
			lock (_lock)
			{
				// Results from the callback of a stopped or replaced scan are dropped.
				if (callback != _scanCallback)
				{
					return;
				}
				var address = result.Device.Address;
				if (!_knownDevices.TryGetValue(address, out device))
				{
					device = new BluetoothLeDevice(result.Device);
					_knownDevices[address] = device;
				}
				// The record and LastSeen are updated before filtering, so a rejected device still
				// has current data.
				var changed = device.Update(result.Rssi, result.ScanRecord.GetBytes());
				device.LastSeen = DateTime.UtcNow;
				if (!_deviceFilter(device))
				{
					return;
				}
				isNew = !_discoveredDevices.Contains(device);
				if (isNew)
				{
					_discoveredDevices.Add(device);
				}
				var isFirstInThisScan = _reportedInThisScan.Add(device);
				// Without allowDuplicates, a device's first result in a scan is reported; repeats
				// with the same RSSI and bytes are not; a change in either is reported as
				// DeviceUpdated.
				if (!isNew && !isFirstInThisScan && !changed && !_allowDuplicates)
				{
					return;
				}
			}
			(isNew ? DeviceDiscovered : DeviceUpdated)?.Invoke(this, new DeviceEventArgs(device));
		}

		private void CheckForDisappearedDevices()
		{
			List<BluetoothLeDevice> disappeared;
			lock (_lock)
			{
				if (_scanCallback == null)
				{
					return;
				}
				var heardSince = DateTime.UtcNow.AddMilliseconds(-DisappearAfterMillis);
				// Connected devices never disappear. With a check every 500 ms, a silent device is
				// dropped about 3000 to 3500 ms after it was last heard.
				disappeared = _discoveredDevices.Where(d => d.LastSeen < heardSince && !d.IsConnected).ToList();
				foreach (var device in disappeared)
				{
					_discoveredDevices.Remove(device);
					_reportedInThisScan.Remove(device);
				}
				_handler.PostDelayed(_checkForDisappearedDevices, DisappearCheckMillis);
			}
			foreach (var device in disappeared)
			{
				DeviceDisappeared?.Invoke(this, new DeviceEventArgs(device));
			}
		}

		private class LeScanCallback : ScanCallback
		{
			private readonly BluetoothLeAdapter _owner;

			public LeScanCallback(BluetoothLeAdapter owner)
			{
				_owner = owner;
			}

			public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
			{
				_owner.OnScanResult(this, result);
			}
		}
	}
}
