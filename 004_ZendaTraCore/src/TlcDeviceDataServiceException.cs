/*
 * Carries a message; TlcDeviceDataService throws it when moving a written device file into place
 * fails.
 */
using MvvmCross.Platform.Core;
using QuasaDex.Misc;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class TlcDeviceDataServiceException : NMException
    {
        public TlcDeviceDataServiceException(string message) : base(message)
        {
        }
    }
}
