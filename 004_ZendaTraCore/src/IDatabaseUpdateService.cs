/*
 * Checks for a database update, installs it when one exists, and reports a DatabaseUpdateResult.
 */
using System.Threading.Tasks;

namespace ZendaTra.Core
{
	public interface IDatabaseUpdateService
    {
		Task<DatabaseUpdateResult> TryUpdateDatabaseIfUpdateAvailable();
    }
}
