using System;

namespace QuasaDex.Core.Core
{
    /// <summary>
    /// Base of the libraries' and the app's own exceptions, so callers can catch them apart from
    /// system exceptions.
    /// </summary>
    public class NMException : Exception
    {
        public NMException()
        {
        }

        public NMException(string message) : base(message)
        {
        }

        public NMException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
