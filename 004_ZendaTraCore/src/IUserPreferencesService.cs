/*
 * Exposes one read-write flag telling whether tracking was prepared on first launch.
 */
namespace ZendaTra.Core
{
	public interface IUserPreferencesService
	{
		bool WasTrackingPreparedOnFirstLaunch { get; set; }
	}
}
