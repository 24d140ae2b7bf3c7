/*
 * Boolean preferences kept in the app's default SharedPreferences, read with a fallback and
 * written synchronously.
 */
using Android.Content;
using Android.Preferences;
using MvvmCross.Platform.Droid;
using QuasaDex.Data.Core.UserPreferences;

namespace QuasaDex.Data.Droid.UserPreferences
{
	/// <summary>
	/// The app's default SharedPreferences.
	/// </summary>
	public class NMUserPreferencesService : INMUserPreferencesService
	{
		/// <summary>
		/// Fetched once at construction; every read and write goes through this instance.
		/// </summary>
		private readonly ISharedPreferences _preferences;

		public NMUserPreferencesService(IMvxAndroidGlobals globals)
		{
			_preferences = PreferenceManager.GetDefaultSharedPreferences(globals.ApplicationContext);
		}

		/// <summary>
		/// A key that was never written reads as false.
		/// </summary>
		public bool GetBool(string key) => GetBool(key, false);

		public bool GetBool(string key, bool defaultValue) => _preferences.GetBoolean(key, defaultValue);

		/// <summary>
		/// Commit writes synchronously on the caller's thread, so the value is stored when PutBool
		/// returns.
		/// </summary>
		public void PutBool(string key, bool value) => _preferences.Edit().PutBoolean(key, value).Commit();
	}
}
