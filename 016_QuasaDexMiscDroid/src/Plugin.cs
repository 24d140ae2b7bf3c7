/*
 * Registers the Android implementations of the misc services with MvvmCross's IoC container when
 * the plugin loads. Each is a lazy singleton, so nothing is constructed here; the first resolve
 * builds the one instance and resolves its constructor parameters, such as the top-activity
 * tracker or the Android globals.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using QuasaDex.Misc.Core.Alerts;
using QuasaDex.Misc.Core.App;
using QuasaDex.Misc.Core.Backup;
using QuasaDex.Misc.Core.Device;
using QuasaDex.Misc.Core.Logging;
using QuasaDex.Misc.Droid.Alerts;
using QuasaDex.Misc.Droid.App;
using QuasaDex.Misc.Droid.Backup;
using QuasaDex.Misc.Droid.Device;

namespace QuasaDex.Misc.Droid
{
	public class Plugin : IMvxPlugin
	{
		/// <summary>
		/// Lazy singletons: they are built on first resolve, when the Android globals are registered.
		/// </summary>
		public void Load()
		{
			Mvx.LazyConstructAndRegisterSingleton<INMAlertService, NMAlertService>();
			Mvx.LazyConstructAndRegisterSingleton<INMDeviceInfoService, NMDeviceInfoService>();
			Mvx.LazyConstructAndRegisterSingleton<INMAppInfoService, NMAppInfoService>();
			Mvx.LazyConstructAndRegisterSingleton<IQuasaDexLoggingService, QuasaDexLoggingService>();
			Mvx.LazyConstructAndRegisterSingleton<INMBackupService, NMBackupService>();
		}
	}
}
