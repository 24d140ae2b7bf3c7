/*
 * Exception for value errors, built from a message only, with no inner exception.
 */
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class TlcValueException : NMException
    {
        public TlcValueException(string message) : base(message)
        {
        }
    }
}
