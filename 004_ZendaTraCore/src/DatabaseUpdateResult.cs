/*
 * The outcomes that IDatabaseUpdateService can report after an update attempt.
 */
namespace ZendaTra.Core
{
	public enum DatabaseUpdateResult
	{
		UpdateInstalled,
		AlreadyUpToDate,
		UpdateFailed,
		UnkownError,
		TaskCancelled,
		
	}
}
