/*
 * Exposes the device's language, its country, and a combined language-and-region string.
 */
namespace ZendaTra.Core
{
    public interface INMDeviceCultureInfoService
    {
        string DeviceLanguage { get; }

        string DeviceCountry { get; }

        string DeviceLanguageAndRegion { get; }
    }
}
