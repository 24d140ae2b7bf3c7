/*
 * Looks up a localized resource string and adjusts it per platform.
 */
using QuasaDex.Resources.Core;
using MvvmCross.Platform;
using QuasaDex.Misc.Core.Device;

namespace ZendaTra.Core
{
    public static class LanleTra
    {
        public static string GetString(string key, bool keepLineBreaks = true)
        {
            if (Mvx.Resolve<INMDeviceInfoService>().Platform == QuasaDex.Misc.Core.NMPlatform.Droid)
            {
                // On Android each backslash-quote pair becomes a plain quote, and keepLineBreaks
                // is ignored.
                return NMResources.GetString(key).Replace("\\\"", "\"");
            }
            else
            {
                if (keepLineBreaks)
                {
                    return NMResources.GetString(key);
                }
				// On other platforms each newline becomes a space, so "a\nb" becomes "a b".
				return  NMResources.GetString(key).Replace("\n", " ");
            }
        }
    }
}
