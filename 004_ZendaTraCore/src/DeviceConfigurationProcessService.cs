/*
 * Reads and writes the selected country code by passing straight through to the device
 * configuration data service, with no validation, so null or empty codes are stored as given.
 */
namespace ZendaTra.Core
{
    public class DeviceConfigurationProcessService : IDeviceConfigurationProcessService
    {
        private readonly IDeviceConfigurationDataService _deviceConfigurationDataService;

        public DeviceConfigurationProcessService(IDeviceConfigurationDataService deviceConfigurationDataService)
        {
            _deviceConfigurationDataService = deviceConfigurationDataService;
        }

        public string GetSelectedCountryCode()
        {
            return _deviceConfigurationDataService.SelectedCountryCode;
        }

        public void SaveSelectedCountryCode(string countryCode)
        {
            _deviceConfigurationDataService.SelectedCountryCode = countryCode;
        }
    }
}
