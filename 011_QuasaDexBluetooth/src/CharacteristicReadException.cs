using System;

namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// Thrown when reading a characteristic failed.
    /// </summary>
    public class CharacteristicReadException : Exception
    {
        public CharacteristicReadException(string message) : base(message)
        {
        }
    }
}
