/*
 * Supplies URLs: database update info, privacy policy, instructions, a country-name-to-URL
 * dictionary, and the event hub resource and request URLs.
 */
using System.Collections.Generic;

namespace ZendaTra.Core
{
	public interface IUrlProviderService
    {
		string GetDatabaseUpdateInfoUrl();

		string GetPrivacyPolicyUrl();

		string GetInstructionsUrl();

	    Dictionary<string, string> GetHotineCountryNameUrlDictionary();

        string GetEventHubResourceUrl();

        string GetEventHubRequestUrl();
	}
}
