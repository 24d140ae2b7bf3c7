using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.Security plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexSecurityPluginBootstrap : MvxPluginBootstrapAction<QuasaDex.Security.PluginLoader>
    {
    }
}
