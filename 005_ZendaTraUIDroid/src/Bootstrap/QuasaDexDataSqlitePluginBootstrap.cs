using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.Data.Sqlite plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexDataSqlitePluginBootstrap : MvxPluginBootstrapAction<QuasaDex.Data.Sqlite.PluginLoader>
    {
    }
}
