/*
 * Builds a culture tag from a device language and country that subclasses supply, lowercasing the
 * language and uppercasing the country.
 */
using System;
using QuasaDex.Core.Core;
using QuasaDex.Security.Core;

namespace ZendaTra.Core
{
    public abstract class AbstractNMDeviceCultureInfoService : INMDeviceCultureInfoService
    {
        public enum SupportedLanguages
        {
            en,
            de
        }

        public abstract string DeviceLanguage { get; }

        public abstract string DeviceCountry { get; }

        public string DeviceLanguageAndRegion
        {
            get
            {
                // For language "EN" and country "de" this returns "en-DE"; a null language or
                // country throws on the case conversion.
                return String.Format("{0}-{1}", DeviceLanguage.ToLowerInvariant(), DeviceCountry.ToUpperInvariant());
            }
        }

        protected AbstractNMDeviceCultureInfoService()
        {

        }
    }
}
