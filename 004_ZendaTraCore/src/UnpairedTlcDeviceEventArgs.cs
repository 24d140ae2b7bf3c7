/*
 * Event data wrapping one UnpairedTlcDevice; it is assigned in the constructor and exposed through
 * a property with a private setter.
 */
using System;

namespace ZendaTra.Core
{
    public class UnpairedTlcDeviceEventArgs : EventArgs
    {
        #region Constructors

        public UnpairedTlcDeviceEventArgs(UnpairedTlcDevice device)
        {
            Device = device;
        }

        #endregion

        #region Properties

        public UnpairedTlcDevice Device { get; private set; }

        #endregion
    }
}
