namespace QuasaDex.Bluetooth.Core
{
    /// <summary>
    /// Advertisement data types, numbered as the Bluetooth assigned numbers.
    /// </summary>
    public enum AdvertisementRecordType
    {
        CompleteLocalName = 0x09,
        ManufacturerSpecificData = 0xFF
    }
}
