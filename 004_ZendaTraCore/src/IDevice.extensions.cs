/*
 * Extracts manufacturer data from a Bluetooth device's advertisement. Only the first
 * ManufacturerSpecificData record counts. The method returns null when there is no such record, or
 * when that record's data is null or not exactly 10 bytes.
 */
using QuasaDex.Bluetooth.Core;

namespace ZendaTra.Core
{
    public static class IDeviceExtensionMethods
    {
        public static ManufacturerSpecificData GetManufacturerSpecificData(this IDevice device)
        {
            foreach (var record in device.AdvertisementRecords)
            {
                switch (record.Type)
                {
                    // ManufacturerSpecificData record in 10 bytes length
                    case AdvertisementRecordType.ManufacturerSpecificData:
                        if (record.Data == null || record.Data.Length != 10)
                        {
                            // Later records are not examined once the first matching record is
                            // rejected.
                            return null;
                        }
                        return new ManufacturerSpecificData(record.Data);
                }
            }
            return null;
        }
    }
}
