/*
 * Reports the device language, limited to English or German, and the device country taken directly
 * from the default Java locale.
 */
using System;
using Java.Util;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class NMDeviceCultureInfoService : AbstractNMDeviceCultureInfoService
    {
        public override string DeviceLanguage
        {
            get
            {
                var supportedLanguageCodes = new[] {Locale.English.Language, Locale.German.Language};
                var deviceLanguageCode = Locale.Default.Language;

                // Example: a French device gives fr, which is not in the list, so en is returned;
                // a German device keeps de.
                return Array.IndexOf(supportedLanguageCodes, deviceLanguageCode) > -1
                    ? deviceLanguageCode
                    : Locale.English.Language;
            }
        }
        
        public override string DeviceCountry
        {
            get { return Locale.Default.Country; }
        }
    }
}
