/*
 * Has MvvmCross bootstrapping load the Color plugin through its PluginLoader.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Color;

namespace ZendaTra.UI.Droid.Bootstrap
{
    public class ColorPluginBootstrap : MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
