using System;

namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// Thrown when discovering a device's services failed.
    /// </summary>
    public class ServiceDiscoveryException : Exception
    {
        public ServiceDiscoveryException(string message) : base(message)
        {
        }
    }
}
