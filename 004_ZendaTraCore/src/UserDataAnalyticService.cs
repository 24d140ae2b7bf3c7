/*
 * Stores the user's consent to analytics in user preferences and passes it on to the Firebase
 * analytics service. The setting counts as enabled while no value has been stored. Initialize
 * hands the stored flag to Firebase initialization, and SetUserDataAnalyticsEnabled updates both
 * the preference and Firebase, so a change made through this class reaches both. Event and
 * screen-view logging are forwarded to Firebase without checking the flag here.
 */
using QuasaDex.Data.Core.UserPreferences;
using QuasaDex.FirebaseAnalytics.Core;
using System.Collections.Generic;

namespace ZendaTra.Core
{
    public class UserDataAnalyticService : IUserDataAnalyticsService
    {
        /// <summary>
        /// Returned by GetUserDataAnalyticsEnabled as long as the preference key has never been
        /// written.
        /// </summary>
        private const bool EnableUserDataAnalyticsByDefault = true;

        private const string UserDataAnalyticsSettingKey = "user_data_analytics_setting";

        private readonly INMUserPreferencesService _userPreferencesService;

        private readonly INMFirebaseAnalyticsService _firebaseAnalyticsService;

        public UserDataAnalyticService(INMUserPreferencesService userPreferencesService,
                                       INMFirebaseAnalyticsService firebaseAnalyticsService)
        {
            _userPreferencesService = userPreferencesService;
            _firebaseAnalyticsService = firebaseAnalyticsService;
        }

        public void Initialize()
        {
            bool isUserDataAnalyticsEnabled = GetUserDataAnalyticsEnabled();

            _firebaseAnalyticsService.Initialize(isUserDataAnalyticsEnabled);
        }

        public bool GetUserDataAnalyticsEnabled()
        {
            return _userPreferencesService.GetBool(UserDataAnalyticsSettingKey, EnableUserDataAnalyticsByDefault);
        }

        public void SetUserDataAnalyticsEnabled(bool enabled)
        {
            // The preference is written before Firebase is switched, so a later
            // GetUserDataAnalyticsEnabled reflects this call.
            _userPreferencesService.PutBool(UserDataAnalyticsSettingKey, enabled);
            _firebaseAnalyticsService.SetFirebaseAnalyticsEnabled(enabled);
        }

        public void LogEvent(string category, IDictionary<string, string> parameters)
        {
            _firebaseAnalyticsService.LogEvent(category, parameters);
        }

        public void LogScreenView(string screenName)
        {
            _firebaseAnalyticsService.LogScreenView(screenName);
        }
    }
}
