/*
 * Holds the selected country code as a read-write property.
 */
namespace ZendaTra.Core
{
	public interface IDeviceConfigurationDataService
	{
		string SelectedCountryCode { get; set; }
    }
}
