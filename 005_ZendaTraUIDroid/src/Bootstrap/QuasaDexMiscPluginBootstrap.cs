using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.Misc plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexMiscPluginBootstrap : MvxPluginBootstrapAction<QuasaDex.Misc.PluginLoader>
    {
    }
}
