/*
 * Produces IRc4EncryptionService instances on demand.
 */
namespace ZendaTra.Core
{
	public interface IRc4EncryptionServiceFactoryService
	{
		IRc4EncryptionService CreateIRc4EncryptionService();
	}
}
