/*
 * Wraps a discovered GATT service; the characteristics it hands out share its device's connection.
 */
using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using QuasaDex.Bluetooth.Core;

namespace QuasaDex.Bluetooth.Droid
{
	/// <summary>
	/// A GATT service found on a connected device.
	/// </summary>
	public class BluetoothLeService : IService
	{
		private readonly GattConnection _connection;
		private readonly BluetoothGattService _nativeService;

		internal BluetoothLeService(GattConnection connection, BluetoothGattService nativeService)
		{
			_connection = connection;
			_nativeService = nativeService;
			Id = Guid.Parse(nativeService.Uuid.ToString());
		}

		public Guid Id { get; }

		public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
		{
			// Ids cross between Guid and Java UUID through their common text form; an id the
			// service lacks gives null, not an exception.
			var characteristic = _nativeService.GetCharacteristic(UUID.FromString(id.ToString()));
			return Task.FromResult(characteristic == null ? null : (ICharacteristic)new BluetoothLeCharacteristic(_connection, characteristic));
		}
	}
}
