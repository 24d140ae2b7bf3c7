using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.LazyLoading plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexLazyLoadingPluginBootstrap : MvxPluginBootstrapAction<QuasaDex.LazyLoading.PluginLoader>
    {
    }
}
