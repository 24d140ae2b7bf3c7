/*
 * Exception for characteristic errors, built from a message alone or from a message with an inner
 * exception.
 */
using System;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class TlcCharacteristicException : NMException
    {
        public TlcCharacteristicException(string message) : base(message)
        {
        }

        public TlcCharacteristicException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
