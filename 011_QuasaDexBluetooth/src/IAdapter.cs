using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// Scans for Bluetooth LE devices and connects to them.
    /// </summary>
    public interface IAdapter
    {
        /// <summary>
        /// Raised for a device the scan sees for the first time.
        /// </summary>
        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        /// <summary>
        /// Raised when a discovered device is no longer seen by the scan.
        /// </summary>
        event EventHandler<DeviceEventArgs> DeviceDisappeared;

        /// <summary>
        /// Raised when a discovered device advertises again (new records or RSSI).
        /// </summary>
        event EventHandler<DeviceEventArgs> DeviceUpdated;

        /// <summary>
        /// Devices seen by the current scan and not disappeared.
        /// </summary>
        IEnumerable<IDevice> DiscoveredDevices { get; }

        /// <summary>
        /// Starts scanning; only devices the filter accepts are reported. With allowDuplicates
        /// every advertisement of a device is reported, otherwise only changed ones.
        /// </summary>
        void StartScanningForDevices(Func<IDevice, bool> deviceFilter, bool allowDuplicates);

        void StopScan();

        /// <summary>
        /// Throws DeviceConnectionException when the connection fails.
        /// </summary>
        Task ConnectToDeviceAsync(IDevice device);

        Task DisconnectDeviceAsync(IDevice device);
    }
}
