/*
 * Translates the app's NMPermission values into the Android manifest permission names that must
 * all be granted for each.
 */
using System;
using QuasaDex.Core.Core;

namespace QuasaDex.Core.Droid
{
    public static class NMPermissionExtensionMethods
    {
        public static string[] GetRequiredAndroidPermissions(this NMPermission permission)
        {
            switch (permission)
            {
                case NMPermission.Camera:
                    return new[] { Android.Manifest.Permission.Camera };
                case NMPermission.Microphone:
                    return new[] { Android.Manifest.Permission.RecordAudio };
                case NMPermission.PushNotifications:
                case NMPermission.BackgroundRefresh:
                    // An empty array means no runtime permission is needed; NMPermissionService
                    // reports PushNotifications as granted and handles BackgroundRefresh before
                    // calling this.
                    return new string[0];
                case NMPermission.Location:
                case NMPermission.LocationAlways:
                    // Coarse and fine come back in this order every time, so repeated requests
                    // compare equal in the open-request lookup.
                    return new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
                case NMPermission.Storage:
                    return new[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };
                case NMPermission.FineLocation:
                    return new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
                default:
                    // Any enum value without a case fails here rather than silently needing
                    // nothing.
                    throw new ArgumentException($"No Android permission configured for NMPermission {permission}", nameof(permission));
            }
        }
    }
}
