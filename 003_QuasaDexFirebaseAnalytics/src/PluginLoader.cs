/*
 * Loads this plugin's platform-specific adaptation through MvvmCross's plugin manager when
 * EnsureLoaded is called.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace QuasaDex.FirebaseAnalytics
{
    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            // The plugin manager must already be registered in the Mvx container before this call.
            var manager = Mvx.Resolve<IMvxPluginManager>();
            manager.EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
