/*
 * Exception for device errors, built from a message only, with no inner exception.
 */
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class TlcDeviceException : NMException
    {
        public TlcDeviceException(string message) : base(message)
        {
        }
    }
}
