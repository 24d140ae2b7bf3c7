/*
 * Answers Bluetooth and location setting queries for the core layer. Each call to
 * OnLocationProvidersChanged, which the providers-changed broadcast receiver makes, raises
 * LocationSettingsChanged.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using ZendaTra.Core;
using MvvmCross.Platform;

namespace ZendaTra.UI.Droid
{
    public class BleLocationSettingsService : IBleLocationSettingsService
    {
        public event EventHandler LocationSettingsChanged;

        public bool IsGpsEnabled()
        {
            // False when the location system service is not a LocationManager; otherwise the
            // enabled state of the GPS provider.
            return (Application.Context.GetSystemService(Context.LocationService) is LocationManager locationManager &&
                    locationManager.IsProviderEnabled(LocationManager.GpsProvider));
        }

        public void OnLocationProvidersChanged()
        {
            LocationSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsBluetoothAppPermissionDenied() => true;

        public bool IsBluetoothGloballyPoweredOff() => true;
    }
}
