using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.FirebaseAnalytics plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexFirebaseAnalyticsPluginBootstrap : MvxPluginBootstrapAction<QuasaDex.FirebaseAnalytics.PluginLoader>
    {
    }
}
