/*
 * Signals that a MeasurementData reading was requested before Decrypt ran.
 */
using MvvmCross.Platform.Core;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class MeasurementDataException : NMException
    {
        public MeasurementDataException()
        {
        }
    }
}
