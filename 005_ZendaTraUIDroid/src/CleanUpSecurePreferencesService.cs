/*
 * Implements ICleanUpSecurePreferencesService with a parameterless constructor.
 * RemoveAllSecurePreferences returns at once without reading or deleting any stored preference.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Security.Keystore;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using ZendaTra.Core;
using Java.Security;
using Javax.Crypto.Spec;
using MvvmCross.Platform;
using Java.Interop;

namespace ZendaTra.UI.Droid
{
    public class CleanUpSecurePreferencesService : ICleanUpSecurePreferencesService
    {
        public CleanUpSecurePreferencesService()
        {
        }

        public void RemoveAllSecurePreferences()
        {
        }
    }
}
