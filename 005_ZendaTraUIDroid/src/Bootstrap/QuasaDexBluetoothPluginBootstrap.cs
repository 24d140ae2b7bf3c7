using MvvmCross.Platform.Plugins;

namespace ZendaTra.UI.Droid.Bootstrap
{
    /// <summary>
    /// Registers the QuasaDex.Bluetooth plugin loader through the plugin bootstrap.
    /// </summary>
    public class QuasaDexBluetoothPluginBootstrap : MvxPluginBootstrapAction<QuasaDex.Bluetooth.PluginLoader>
    {
    }
}
