/*
 * A single operation that removes every entry from secure preferences.
 */
namespace ZendaTra.Core
{
	public interface ICleanUpSecurePreferencesService
	{
		void RemoveAllSecurePreferences();
	}
}
