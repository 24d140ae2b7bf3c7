/*
 * Reports GPS and Bluetooth availability, and raises an event when these settings change so
 * callers can repeat the three checks.
 */
using System;

namespace ZendaTra.Core
{
    public interface IBleLocationSettingsService
    {
        event EventHandler LocationSettingsChanged;

        bool IsGpsEnabled();
        bool IsBluetoothGloballyPoweredOff();
        bool IsBluetoothAppPermissionDenied();
    }
}
