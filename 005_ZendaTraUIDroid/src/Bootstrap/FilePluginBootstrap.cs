/*
 * Has MvvmCross bootstrapping load the File plugin through its PluginLoader.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.File;

namespace ZendaTra.UI.Droid.Bootstrap
{
    public class FilePluginBootstrap : MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
