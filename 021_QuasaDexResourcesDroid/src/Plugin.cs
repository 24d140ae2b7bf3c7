/*
 * Registers the resources service as a lazily built singleton when MvvmCross loads this plugin.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using QuasaDex.Resources.Core;

namespace QuasaDex.Resources.Droid
{
	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.LazyConstructAndRegisterSingleton<INMResourcesService, NMResourcesService>();
		}
	}
}
