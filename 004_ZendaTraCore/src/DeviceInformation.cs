/*
 * Holds four device identification strings that are set only through the constructor and cannot be
 * changed from outside. None of the values is checked, so any of them may be null.
 */
namespace ZendaTra.Core
{
    public class DeviceInformation
    {
        public DeviceInformation(string firmwareVersion, string hardwareVersion, string serialNumber, string systemId)
        {
            FirmwareVersion = firmwareVersion;
            HardwareVersion = hardwareVersion;
            SerialNumber = serialNumber;
            SystemId = systemId;
        }

        public string FirmwareVersion { get; private set; }

        public string HardwareVersion { get; private set; }

        public string SerialNumber { get; private set; }

        public string SystemId { get; private set; }
    }
}
