/*
 * Reports the Android build configuration as always AppBuildConfig.ReleaseProd.
 */
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
	public class ConfigurationService : AbstractConfigurationService
	{
		public override AppBuildConfig BuildConfig => AppBuildConfig.ReleaseProd;
	}
}
