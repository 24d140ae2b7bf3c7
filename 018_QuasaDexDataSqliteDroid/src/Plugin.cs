using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.File;

namespace QuasaDex.Data.Sqlite.Droid
{
	public class Plugin : IMvxPlugin
	{
		/// <summary>
		/// The app's database, "database.db" in the file store (the app copies it there at start).
		/// Built on first resolve, when the File plugin's store is registered.
		/// </summary>
		public void Load()
		{
			Mvx.RegisterSingleton<INMDatabaseService>(() => new NMDatabaseService(Mvx.Resolve<IMvxFileStore>().NativePath("database.db")));
		}
	}
}
