using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// A Bluetooth LE device seen by a scan, with its last advertisement.
    /// </summary>
    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        int? Rssi { get; }
        IEnumerable<AdvertisementRecord> AdvertisementRecords { get; }

        /// <summary>
        /// The GATT services of the connected device; throws ServiceDiscoveryException on failure.
        /// </summary>
        Task<IEnumerable<IService>> GetServicesAsync();
    }
}
