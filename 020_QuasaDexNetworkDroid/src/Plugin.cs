/*
 * Registers the Android network services as lazy singletons. None is constructed when the plugin
 * loads; each is built once, on its first resolve, so the order of registration does not matter.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using QuasaDex.Network.Core.BasicAuth;
using QuasaDex.Network.Core.DataTransferMonitor;
using QuasaDex.Network.Core.Http;
using QuasaDex.Network.Core.Reachability;
using QuasaDex.Network.Droid.Reachability;

namespace QuasaDex.Network.Droid
{
	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.LazyConstructAndRegisterSingleton<INMHttpClientPool, NMHttpClientPool>();
			Mvx.LazyConstructAndRegisterSingleton<INMReachabilityService, NMReachabilityService>();
			Mvx.LazyConstructAndRegisterSingleton<INMDataTransferMonitorService, NMDataTransferMonitorService>();
			Mvx.LazyConstructAndRegisterSingleton<INMBasicAuthService, NMBasicAuthService>();
		}
	}
}
