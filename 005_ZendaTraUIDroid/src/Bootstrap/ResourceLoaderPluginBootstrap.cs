/*
 * Has MvvmCross bootstrapping load the ResourceLoader plugin through its PluginLoader.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.ResourceLoader;

namespace ZendaTra.UI.Droid.Bootstrap
{
    public class ResourceLoaderPluginBootstrap : MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
