/*
 * The RC4 cipher contract: Initalize takes the password bytes that Encrypt and Decrypt then work
 * with on byte arrays.
 */
namespace ZendaTra.Core
{
	public interface IRc4EncryptionService
	{
		void Initalize(byte[] password);

		byte[] Encrypt(byte[] input);

		byte[] Decrypt(byte[] input);
	}
}
