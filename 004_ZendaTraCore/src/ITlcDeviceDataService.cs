/*
 * An async cache of paired TLC devices: list all, add one, delete one by Guid, and fetch one by an
 * id given as a string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZendaTra.Core
{
    public interface ITlcDeviceDataService
    {
        Task<IList<PairedTlcDevice>> GetAllCachedTlcDevices();
        Task AddDeviceToCache(PairedTlcDevice pairedTlcDevice);
        Task DeleteDeviceFromCache(Guid deviceId);
        Task<PairedTlcDevice> GetTlcDevice(string deviceId);
    }
}
