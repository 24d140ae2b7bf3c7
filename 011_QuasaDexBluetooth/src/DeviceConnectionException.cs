using System;

namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// Thrown when connecting to a device failed.
    /// </summary>
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message)
        {
        }
    }
}
