using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.Core plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexCorePluginBootstrap : MvxPluginBootstrapAction<QuasaDex.Core.PluginLoader>
    {
    }
}
