using System.Threading.Tasks;

namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// A GATT characteristic; reads throw CharacteristicReadException, writes
    /// CharacteristicWriteException.
    /// </summary>
    public interface ICharacteristic
    {
        Task<byte[]> ReadAsync();
        Task WriteAsync(byte[] data);
    }
}
