/*
 * Event data carrying the paired device that a detected or disappeared notification refers to,
 * assigned once in the constructor.
 */
using System;

namespace ZendaTra.Core
{
    public class PairedTlcDeviceEventArgs : EventArgs
    {
        #region Constructors

        public PairedTlcDeviceEventArgs(PairedTlcDevice device)
        {
            Device = device;
        }

        #endregion

        #region Properties

        public PairedTlcDevice Device { get; private set; }

        #endregion
    }
}
