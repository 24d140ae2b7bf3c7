using System;

namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// Thrown when writing a characteristic failed.
    /// </summary>
    public class CharacteristicWriteException : Exception
    {
        public CharacteristicWriteException(string message) : base(message)
        {
        }
    }
}
