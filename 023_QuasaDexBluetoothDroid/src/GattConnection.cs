/*
 * Holds one GATT link as two one-shot results, connected (true or false) and disconnected, both
 * set from Android's callbacks. RunAsync holds a one-slot semaphore for each operation's whole
 * life and parks the operation's completion source in _operation. The read, write and discovery
 * callbacks complete it, and a disconnection completes it with Failure. Once the link ends, both
 * results stay set, so a new link needs a new object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using QuasaDex.Bluetooth.Core;

namespace QuasaDex.Bluetooth.Droid
{
	/// <summary>
	/// One GATT link to a device: connects, runs one operation at a time (the phone allows no more)
	/// and hears their outcomes on the binder thread. A lost link fails the operation under way.
	/// </summary>
	internal class GattConnection : BluetoothGattCallback
	{
		private readonly object _lock = new object();
		private readonly SemaphoreSlim _operationLock = new SemaphoreSlim(1, 1);
		private readonly TaskCompletionSource<bool> _connected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		private readonly TaskCompletionSource<bool> _disconnected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		private TaskCompletionSource<(GattStatus Status, byte[] Value)> _operation;
		private BluetoothGatt _gatt;
		private IList<IService> _services;

		/// <summary>
		/// True once connected, false when the attempt failed.
		/// </summary>
		public Task<bool> Connected => _connected.Task;

		/// <summary>
		/// Done when the link has ended (or was never made).
		/// </summary>
		public Task Disconnected => _disconnected.Task;

		/// <summary>
		/// True only between a successful connect and the end of the link; Result is read only
		/// after the task has completed, so it never blocks.
		/// </summary>
		public bool IsConnected => _connected.Task.IsCompleted && _connected.Task.Result && !_disconnected.Task.IsCompleted;

		public bool IsDisconnecting { get; private set; }

		public async Task ConnectAsync(BluetoothDevice device, Context context)
		{
			var gatt = device.ConnectGatt(context, false, this);
			if (gatt == null)
			{
				// Goes through the disconnection path, so Connected gives false and Disconnected
				// completes, releasing anyone awaiting them before the throw.
				OnConnectionStateChange(null, GattStatus.Failure, ProfileState.Disconnected);
				throw new DeviceConnectionException("Could not connect to " + device.Name + ": Bluetooth is off");
			}
			lock (_lock)
			{
				_gatt = gatt;
			}
			// A DisconnectAsync that ran before _gatt was set had no link to end, so the
			// disconnection is carried out here.
			if (IsDisconnecting)
			{
				gatt.Disconnect();
			}
			if (!await _connected.Task.ConfigureAwait(false))
			{
				throw new DeviceConnectionException("Could not connect to " + device.Name);
			}
		}

		public Task DisconnectAsync()
		{
			BluetoothGatt gatt;
			lock (_lock)
			{
				IsDisconnecting = true;
				gatt = _gatt;
			}
			gatt?.Disconnect();
			return _disconnected.Task;
		}

		public async Task<IEnumerable<IService>> GetServicesAsync()
		{
			if (_services == null)
			{
				var result = await RunAsync(gatt => gatt.DiscoverServices()).ConfigureAwait(false);
				if (result.Status != GattStatus.Success)
				{
					throw new ServiceDiscoveryException("Service discovery failed: " + result.Status);
				}
				// Services are cached for this connection; a failed discovery throws before
				// caching, so the next call tries again.
				_services = _gatt.Services.Select(s => (IService)new BluetoothLeService(this, s)).ToList();
			}
			return _services;
		}

		/// <summary>
		/// Starts an operation once the one before has ended, and waits for its outcome.
		/// </summary>
		internal async Task<(GattStatus Status, byte[] Value)> RunAsync(Func<BluetoothGatt, bool> start)
		{
			await _operationLock.WaitAsync().ConfigureAwait(false);
			try
			{
				var operation = new TaskCompletionSource<(GattStatus Status, byte[] Value)>(TaskCreationOptions.RunContinuationsAsynchronously);
				BluetoothGatt gatt;
				lock (_lock)
				{
					// Checked after the semaphore is held, so an operation on a lost link fails at
					// once rather than waiting for a callback.
					if (!IsConnected)
					{
						return (GattStatus.Failure, null);
					}
					_operation = operation;
					gatt = _gatt;
				}
				if (!start(gatt))
				{
					return (GattStatus.Failure, null);
				}
				return await operation.Task.ConfigureAwait(false);
			}
			finally
			{
				lock (_lock)
				{
					// With _operation cleared, a callback that arrives after this operation ended
					// does nothing until another operation sets it.
					_operation = null;
				}
				_operationLock.Release();
			}
		}

		private void Complete(GattStatus status, byte[] value)
		{
			lock (_lock)
			{
				_operation?.TrySetResult((status, value));
			}
		}

		public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
		{
			if (newState == ProfileState.Connected && status == GattStatus.Success)
			{
				_connected.TrySetResult(true);
			}
			else if (newState == ProfileState.Disconnected)
			{
				// Close releases the client; Connected turns false only if it was not already
				// true, and any operation under way ends with Failure.
				gatt?.Close();
				_connected.TrySetResult(false);
				_disconnected.TrySetResult(true);
				Complete(GattStatus.Failure, null);
			}
		}

		public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
		{
			Complete(status, null);
		}

		public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			Complete(status, characteristic.GetValue());
		}

		public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			Complete(status, null);
		}
	}
}
