/*
 * Forwards location-provider change broadcasts to the registered IBleLocationSettingsService.
 * Other actions are ignored, and so is a service that is not a BleLocationSettingsService, because
 * the as-cast then yields null.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Locations;
using MvvmCross.Platform;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class BleLocationSettingChangedBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == LocationManager.ProvidersChangedAction)
            {
                (Mvx.Resolve<IBleLocationSettingsService>() as BleLocationSettingsService)?.OnLocationProvidersChanged();
            }
        }
    }
}
