/*
 * Exception for service errors, built from a message alone or from a message with an inner
 * exception.
 */
using System;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class TlcServiceException : NMException
    {
        public TlcServiceException(string message) : base(message)
        {
        }

        public TlcServiceException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
