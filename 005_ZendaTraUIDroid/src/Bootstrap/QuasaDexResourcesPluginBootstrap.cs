using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.Resources plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexResourcesPluginBootstrap : MvxPluginBootstrapAction<QuasaDex.Resources.PluginLoader>
    {
    }
}
