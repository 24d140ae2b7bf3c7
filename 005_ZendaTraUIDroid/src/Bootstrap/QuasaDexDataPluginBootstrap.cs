using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.Data plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexDataPluginBootstrap : MvxPluginBootstrapAction<QuasaDex.Data.PluginLoader>
    {
    }
}
