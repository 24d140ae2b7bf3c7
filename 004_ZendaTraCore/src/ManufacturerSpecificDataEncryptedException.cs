using QuasaDex.Misc.Core;

namespace ZendaTra.Core
{
    public class ManufacturerSpecificDataEncryptedException: NMException
    {
        public ManufacturerSpecificDataEncryptedException()
        {
        }
    }
}
