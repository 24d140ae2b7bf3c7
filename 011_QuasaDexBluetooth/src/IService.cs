using System;
using System.Threading.Tasks;

namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// A GATT service of a connected device.
    /// </summary>
    public interface IService
    {
        Guid Id { get; }

        /// <summary>
        /// The characteristic with the given id, or null when the service has none.
        /// </summary>
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }
}
