/*
 * Reads and writes one characteristic through the connection's one-at-a-time operations. Any
 * status other than success becomes the matching exception, including a lost link or a start the
 * phone refused.
 */
using System.Threading.Tasks;
using Android.Bluetooth;
using QuasaDex.Bluetooth.Core;

namespace QuasaDex.Bluetooth.Droid
{
	/// <summary>
	/// A characteristic of a connected device's service: read and written over its GATT link.
	/// </summary>
	public class BluetoothLeCharacteristic : ICharacteristic
	{
		private readonly GattConnection _connection;
		private readonly BluetoothGattCharacteristic _nativeCharacteristic;

		internal BluetoothLeCharacteristic(GattConnection connection, BluetoothGattCharacteristic nativeCharacteristic)
		{
			_connection = connection;
			_nativeCharacteristic = nativeCharacteristic;
		}

		public async Task<byte[]> ReadAsync()
		{
			var result = await _connection.RunAsync(gatt => gatt.ReadCharacteristic(_nativeCharacteristic)).ConfigureAwait(false);
			if (result.Status != GattStatus.Success)
			{
				throw new CharacteristicReadException("Reading " + _nativeCharacteristic.Uuid + " failed: " + result.Status);
			}
			return result.Value;
		}

		public async Task WriteAsync(byte[] data)
		{
			// A false from SetValue skips the write call; either false makes RunAsync return
			// Failure without waiting for a callback.
			var result = await _connection.RunAsync(gatt => _nativeCharacteristic.SetValue(data) && gatt.WriteCharacteristic(_nativeCharacteristic)).ConfigureAwait(false);
			if (result.Status != GattStatus.Success)
			{
				throw new CharacteristicWriteException("Writing " + _nativeCharacteristic.Uuid + " failed: " + result.Status);
			}
		}
	}
}
