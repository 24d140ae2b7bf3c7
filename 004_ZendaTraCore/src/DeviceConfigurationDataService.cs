/*
 * Holds the country code the user selected, as a plain settable property.
 */
namespace ZendaTra.Core
{
    public class DeviceConfigurationDataService : IDeviceConfigurationDataService
	{
        public string SelectedCountryCode { get; set; }
    }
}
