/*
 * Has MvvmCross bootstrapping load the Sqlite plugin through its PluginLoader.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Sqlite;

namespace ZendaTra.UI.Droid.Bootstrap
{
    public class SqlitePluginBootstrap : MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
