/*
 * Registers the Android secure-preferences service as a lazy singleton, built on first resolve
 * from the Android globals.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using QuasaDex.Security.Core.SecureStorage;
using QuasaDex.Security.Droid.SecureStorage;

namespace QuasaDex.Security.Droid
{
	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.LazyConstructAndRegisterSingleton<INMSecureUserPreferencesService, NMSecureUserPreferencesService>();
		}
	}
}
