namespace QuasaDex.Core.Core
{
    /// <summary>
    /// Platform-neutral permissions; each platform maps them to its own.
    /// </summary>
    public enum NMPermission
    {
        Camera,
        Microphone,
        PushNotifications,
        BackgroundRefresh,
        Location,
        LocationAlways,
        FineLocation,
        Storage,
        Bluetooth,
    }
}
