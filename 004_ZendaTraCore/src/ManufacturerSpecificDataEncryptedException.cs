/*
 * Thrown by ManufacturerSpecificData getters when they are read before Decrypt has cleared
 * IsEncrypted.
 */
using QuasaDex.Misc.Core;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class ManufacturerSpecificDataEncryptedException: NMException
    {
        public ManufacturerSpecificDataEncryptedException()
        {
        }
    }
}
