/*
 * Builds a shared access signature token for a resource URI from a key name and a key.
 */
namespace ZendaTra.Core
{
    public interface ISasTokenService
    {
        string GenerateToken(string resourceUri, string keyName, string key);
    }
}
