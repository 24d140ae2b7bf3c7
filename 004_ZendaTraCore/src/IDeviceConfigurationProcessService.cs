/*
 * Reads and saves the selected country code through method calls.
 */
namespace ZendaTra.Core
{
	public interface IDeviceConfigurationProcessService
	{
		string GetSelectedCountryCode();
		void SaveSelectedCountryCode(string countryCode);
	}
}
