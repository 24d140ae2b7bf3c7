/*
 * Maps a GasType to its localized display name, with a generic unknown-gas text for every value
 * other than Propane and Butane.
 */
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
    public static class GasTypeExtentionMethods
    {
        public static string ToLocalizedString(this GasType type)
        {
            switch (type)
            {
                case GasType.Propane:
                    return NMResources.GetString("ConfigureDevicePropane");
                case GasType.Butane:
                    return NMResources.GetString("ConfigureDeviceButane");
                default:
                    return NMResources.GetString("ConfigureDeviceUnknownTypeOfGas");
            }
        }
    }
}
