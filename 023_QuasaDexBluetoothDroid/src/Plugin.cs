/*
 * Registers the Bluetooth implementation as a lazily built singleton when MvvmCross loads this
 * plugin.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using QuasaDex.Bluetooth.Core;

namespace QuasaDex.Bluetooth.Droid
{
	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			Mvx.LazyConstructAndRegisterSingleton<IBluetoothImplementation, BluetoothImplementation>();
		}
	}
}
