/*
 * Supplies web page and service URLs. Page URLs join a fixed base address and a relative path: the
 * privacy policy and instructions pick a German or an international path from the device language,
 * and the hotline list maps localized country names to their pages. The database-update and
 * event-hub addresses come from the configuration service instead of constants. Each call builds
 * its result again, so a change in device language or configuration shows up on the next call.
 */
using QuasaDex.Resources.Core;
using System.Collections.Generic;

namespace ZendaTra.Core
{
    public class UrlProviderService : IUrlProviderService
    {
        /// <summary>
        /// The base ends with a slash and none of the relative paths below starts with one, so
        /// plain concatenation yields exactly one separator.
        /// </summary>
        private const string BasePath = "https://www.levelcontrol-vendor.example/";

        private const string PrivacyPolicyINTPath = "int/en/home/privacy-policy.html";

        private const string PrivacyPolicyDEPath = "de/de/home/datenschutz.html";

        private const string InstructionsINTPath = "int/en/service/self-service";

        private const string InstructionsDEPath = "de/de/service/mireto-service";

        private const string HotlineGermanyPath = "de/de/service/kundenservice";

        private const string HotlineBelgiumPath = "nl/nl/service/mireto-service-hotline.html";

        private const string HotlineBelgiumFrenchPath = "fr/fr/sav/mireto-sav-assistance-telephonique.html";

        private const string HotlineDenmarkPath = "dk/dk/service/mireto-service-hotline.html";

        private const string HotlineSpainPath = "es/es/inicio/indice.html#message";

        private const string HotlineFrancePath = "fr/fr/sav/mireto-sav-assistance-telephonique.html";

        private const string HotlineItalyPath = "it/it/home/index.html#hotline";

        private const string HotlineNetherlandPath = "nl/nl/home/index.html#hotline";

        private const string HotlineNorwayPath = "no/no/home/indeks.html#message";

        private const string HotlineAustriaPath = "de/de/service/kundenservice";

        private const string HotlinePolandPath = "pl/pl/strona-glowna/indeks.html#message";

        private const string HotlineSwitzerlandPath = "de/de/home/index.html#hotline";

        private const string HotlineSwitzerlandFrenchPath = "fr/fr/home/index.html#hotline";

        private const string HotlineSwitzerlandItalianPath = "it/it/home/index.html#hotline";

        private const string HotlineSwedenPath = "se/se/home/index.html#hotline";

        private const string HotlineUnitedKingdomPath = "int/en/service/customer-service";

        private readonly INMDeviceCultureInfoService _deviceCultureInfoService;

        private readonly IConfigurationService _configurationService;

        public UrlProviderService(INMDeviceCultureInfoService deviceCultureInfoService, IConfigurationService configurationService)
        {
            _deviceCultureInfoService = deviceCultureInfoService;
            _configurationService = configurationService;
        }

        public string GetDatabaseUpdateInfoUrl()
        {
            return _configurationService.DatabaseUpdateInfoUrl;
        }

        public string GetPrivacyPolicyUrl()
        {
            // DeviceLanguage must equal the enum member name "de" exactly; any other value,
            // including null or a region-qualified code, falls back to the international page.
            if (_deviceCultureInfoService.DeviceLanguage == AbstractNMDeviceCultureInfoService.SupportedLanguages.de.ToString())
            {
                return BasePath + PrivacyPolicyDEPath;
            }
            else
            {
                return BasePath + PrivacyPolicyINTPath;
            }
        }

        public string GetInstructionsUrl()
        {
            // Same language rule as GetPrivacyPolicyUrl.
            if (_deviceCultureInfoService.DeviceLanguage == AbstractNMDeviceCultureInfoService.SupportedLanguages.de.ToString())
            {
                return BasePath + InstructionsDEPath;
            }
            else
            {
                return BasePath + InstructionsINTPath;
            }
        }

        public Dictionary<string, string> GetHotineCountryNameUrlDictionary()
        {
            // A new dictionary is built on each call; keys must stay unique, because the
            // collection initializer calls Add, which throws on a duplicate key. Some countries
            // share a path: Germany and Austria point to the same page, as do French-speaking
            // Belgium and France.
            var countryHotlineDictionary = new Dictionary<string, string>
            {
                { "Deutschland", BasePath + HotlineGermanyPath },
                { "België", BasePath +  HotlineBelgiumPath },
                { "Belgique", BasePath +  HotlineBelgiumFrenchPath },
                { "Danmark", BasePath +  HotlineDenmarkPath },
                { "España", BasePath +  HotlineSpainPath },
                { "France", BasePath +  HotlineFrancePath },
                { "Italia", BasePath +  HotlineItalyPath },
                { "Nederland", BasePath +  HotlineNetherlandPath },
                { "Norge", BasePath +  HotlineNorwayPath },
                { "Österreich", BasePath +  HotlineAustriaPath },
                { "Polska", BasePath +  HotlinePolandPath },
                { "Schweiz", BasePath +  HotlineSwitzerlandPath },
                { "Suisse", BasePath +  HotlineSwitzerlandFrenchPath },
                { "Svizzera", BasePath +  HotlineSwitzerlandItalianPath },
                { "Sverige", BasePath +  HotlineSwedenPath },
                { "United Kingdom", BasePath +  HotlineUnitedKingdomPath }
            };
            return countryHotlineDictionary;
        }

        public string GetEventHubResourceUrl()
        {
            // Plain concatenation adds no separator, so whether the base ends with a slash decides
            // how the name is joined.
            return _configurationService.EventHubBaseUrl + _configurationService.EventHubName;
        }

        public string GetEventHubRequestUrl()
        {
            // Equals GetEventHubResourceUrl() followed by "/messages".
            return _configurationService.EventHubBaseUrl + _configurationService.EventHubName + "/messages";
        }
    }
}
