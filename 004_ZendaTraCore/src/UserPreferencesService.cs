/*
 * Backs the first-launch tracking flag with INMUserPreferencesService, reading and writing a bool
 * under one fixed key. Nothing is cached, so each get and set goes straight to that service.
 */
using QuasaDex.Data.Core.UserPreferences;

namespace ZendaTra.Core
{
	public class UserPreferencesService : IUserPreferencesService
	{
		/// <summary>
		/// Changing this key string hides values saved under the old key, so the flag would read
		/// false again.
		/// </summary>
		private const string WasTrackingPreparedOnFirstLaunchKey = "BRIVOVIOWasTrackingPreparedOnFirstLaunch";
		
		private INMUserPreferencesService _nmUserPreferencesService;
	    public UserPreferencesService(INMUserPreferencesService nmUserPreferencesService)
	    {
		    _nmUserPreferencesService = nmUserPreferencesService;
	    }

	    public bool WasTrackingPreparedOnFirstLaunch
	    {
		    get
		    {
                // Returns false when nothing has been saved under the key yet.
                return _nmUserPreferencesService.GetBool(WasTrackingPreparedOnFirstLaunchKey, false);
            }
		    set
		    {
                _nmUserPreferencesService.PutBool(WasTrackingPreparedOnFirstLaunchKey, value);
            }
	    }
	}
}
