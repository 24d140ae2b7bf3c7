/*
 * Event data for the adapter's device events, carrying the device discovered, updated or gone.
 */
using System;

namespace QuasaDex.Bluetooth.Core
{
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; private set; }
    }
}
