using Android.Content;
using MvvmCross.Platform.Droid;
using QuasaDex.Security.Core.SecureStorage;

namespace QuasaDex.Security.Droid.SecureStorage
{
	/// <summary>
	/// A private SharedPreferences file of its own, apart from the app's plain preferences. The
	/// values are stored as given: the app's private storage is their only protection.
	/// </summary>
	public class NMSecureUserPreferencesService : INMSecureUserPreferencesService
	{
		private const string PreferencesName = "nm_secure_preferences";

		private readonly ISharedPreferences _preferences;

		public NMSecureUserPreferencesService(IMvxAndroidGlobals globals)
		{
			_preferences = globals.ApplicationContext.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
		}

		public string GetString(string key) => _preferences.GetString(key, null);

		public void PutString(string key, string value) => _preferences.Edit().PutString(key, value).Commit();

		public void Remove(string key) => _preferences.Edit().Remove(key).Commit();
	}
}
