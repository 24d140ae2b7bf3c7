/*
 * Has MvvmCross bootstrapping load the Json plugin through its PluginLoader.
 */
using MvvmCross.Plugins.Json;

namespace ZendaTra.UI.Droid.Bootstrap
{
    public class JsonPluginBootstrap : MvvmCross.Platform.Plugins.MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
