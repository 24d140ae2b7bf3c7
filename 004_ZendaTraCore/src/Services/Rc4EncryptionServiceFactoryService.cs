/*
 * Each call builds a separate Rc4EncryptionService through the MvvmCross IoC container, so
 * instances never share cipher state.
 */
using MvvmCross.Platform;

namespace ZendaTra.Core.Services
{
    public class Rc4EncryptionServiceFactoryService : IRc4EncryptionServiceFactoryService
    {   
        public IRc4EncryptionService CreateIRc4EncryptionService()
        {
            return Mvx.IocConstruct<Rc4EncryptionService>();
        }
    }
}
