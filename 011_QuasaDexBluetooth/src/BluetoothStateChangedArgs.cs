/*
 * Event data for IBluetoothImplementation.StateChanged, carrying the radio's state after the
 * change.
 */
using System;

namespace QuasaDex.Bluetooth.Core
{
    public class BluetoothStateChangedArgs : EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState newState)
        {
            NewState = newState;
        }

        public BluetoothState NewState { get; private set; }
    }
}
