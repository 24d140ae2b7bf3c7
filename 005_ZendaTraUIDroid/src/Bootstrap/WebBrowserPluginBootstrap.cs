/*
 * Has MvvmCross bootstrapping load the WebBrowser plugin through its PluginLoader.
 */
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.WebBrowser;

namespace ZendaTra.UI.Droid.Bootstrap
{
    public class WebBrowserPluginBootstrap : MvxPluginBootstrapAction<PluginLoader>
    {
    }
}
