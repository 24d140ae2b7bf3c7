namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// One record of a device's advertisement: its type and raw data.
    /// </summary>
    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public AdvertisementRecordType Type { get; private set; }
        public byte[] Data { get; private set; }
    }
}
