using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using QuasaDex.Data.Core.Caching;
using QuasaDex.Data.Core.FileSystem;
using QuasaDex.Data.Core.UserPreferences;
using QuasaDex.Data.Droid.UserPreferences;

namespace QuasaDex.Data.Droid
{
	public class Plugin : IMvxPlugin
	{
		/// <summary>
		/// Lazy singletons: the file cache needs the File plugin's store, which may load later.
		/// </summary>
		public void Load()
		{
			Mvx.LazyConstructAndRegisterSingleton<INMUserPreferencesService, NMUserPreferencesService>();
			Mvx.LazyConstructAndRegisterSingleton<INMFileCacheService, NMFileCacheService>();
			Mvx.LazyConstructAndRegisterSingleton<INMFileSystemService, NMFileSystemService>();
		}
	}
}
