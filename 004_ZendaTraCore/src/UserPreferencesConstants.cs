/*
 * The preference key string for the user-data analytics setting.
 */
namespace ZendaTra.Core
{
	public static class UserPreferencesConstants
	{
		public const string UserDataAnalyticsSettingKey = "user_data_analytics_setting";
	}
}
