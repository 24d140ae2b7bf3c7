/*
 * Lets MvvmCross load this plugin: EnsureLoaded has the resolved plugin manager load the platform
 * adaption for this loader.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace QuasaDex.Core
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            var manager = Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
