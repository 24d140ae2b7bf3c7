/*
 * Wraps the phone's Bluetooth adapter for the shared code. It reports whether an adapter exists
 * and is on, and offers an LE adapter built over it. A StateChanged event is fed by a broadcast
 * receiver that the constructor registers on the application context. Without an adapter no
 * receiver is registered, so the event never fires.
 */
using System;
using Android.Bluetooth;
using Android.Content;
using MvvmCross.Platform.Droid;
using QuasaDex.Bluetooth.Core;

namespace QuasaDex.Bluetooth.Droid
{
	/// <summary>
	/// The phone's Bluetooth adapter: present or not, on or off, and its state changes as the
	/// adapter broadcasts them.
	/// </summary>
	public class BluetoothImplementation : IBluetoothImplementation
	{
		private readonly BluetoothAdapter _bluetoothAdapter;

		public BluetoothImplementation(IMvxAndroidGlobals globals)
		{
			var context = globals.ApplicationContext;
			// Null when there is no Bluetooth service or no adapter; the LE adapter is still
			// built, with that null.
			_bluetoothAdapter = ((BluetoothManager)context.GetSystemService(Context.BluetoothService))?.Adapter;
			Adapter = new BluetoothLeAdapter(context, _bluetoothAdapter);
			if (_bluetoothAdapter != null)
			{
				context.RegisterReceiver(new StateChangedReceiver(this), new IntentFilter(BluetoothAdapter.ActionStateChanged));
			}
		}

		public bool IsAvailable => _bluetoothAdapter != null;

		public bool IsOn => _bluetoothAdapter != null && _bluetoothAdapter.IsEnabled;

		public event EventHandler<BluetoothStateChangedArgs> StateChanged;

		public IAdapter Adapter { get; }

		private static BluetoothState ToBluetoothState(int adapterState)
		{
			switch (adapterState)
			{
				case BluetoothAdapter.StateOn:
					return BluetoothState.On;
				case BluetoothAdapter.StateOff:
					return BluetoothState.Off;
				default:
					return BluetoothState.Unknown;
			}
		}

		private class StateChangedReceiver : BroadcastReceiver
		{
			private readonly BluetoothImplementation _owner;

			public StateChangedReceiver(BluetoothImplementation owner)
			{
				_owner = owner;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				// Transitional states such as turning on or off, and a missing extra read as -1,
				// give Unknown.
				var state = ToBluetoothState(intent.GetIntExtra(BluetoothAdapter.ExtraState, -1));
				_owner.StateChanged?.Invoke(_owner, new BluetoothStateChangedArgs(state));
			}
		}
	}
}
