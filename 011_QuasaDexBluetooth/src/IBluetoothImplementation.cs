using System;

namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// The device's Bluetooth LE radio: whether it exists and is on, its state changes, and the
    /// adapter that scans and connects.
    /// </summary>
    public interface IBluetoothImplementation
    {
        bool IsAvailable { get; }
        bool IsOn { get; }
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
        IAdapter Adapter { get; }
    }
}
