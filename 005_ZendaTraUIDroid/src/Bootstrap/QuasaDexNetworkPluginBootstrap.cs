using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.Network plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexNetworkPluginBootstrap : MvxPluginBootstrapAction<QuasaDex.Network.PluginLoader>
    {
    }
}
