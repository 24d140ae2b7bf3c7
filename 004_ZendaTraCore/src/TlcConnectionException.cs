/*
 * Exception for connection errors, built from a message alone or from a message with an inner
 * exception.
 */
using System;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class TlcConnectionException : NMException
    {
        public TlcConnectionException(string message) : base(message)
        {
        }

        public TlcConnectionException(string message, Exception exception) : base(message, exception)
        {
        }     
    }
}
