/*
 * Pairs a serial number with a system id; both are set only through the constructor.
 */
namespace ZendaTra.Core
{
    public class SerialNumberAndSystemId
    {
		public SerialNumberAndSystemId(string serialNumber, string systemId)
		{
		    SerialNumber = serialNumber;
		    SystemId = systemId;
		}

		public string SerialNumber { get; private set; }
		public string SystemId { get; private set; }
    }
}
