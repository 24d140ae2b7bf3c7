namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// State of the Bluetooth radio; Unauthorized means the app may not use it.
    /// </summary>
    public enum BluetoothState
    {
        Unknown,
        Unauthorized,
        On,
        Off
    }
}
