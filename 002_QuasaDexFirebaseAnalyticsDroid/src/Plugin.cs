/*
 * Registers the Android analytics service with MvvmCross as a singleton that is built lazily when
 * the plugin loads.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;
using QuasaDex.FirebaseAnalytics.Core;

namespace QuasaDex.FirebaseAnalytics.Droid
{
	public class Plugin : IMvxPlugin
	{
		public void Load() => Mvx.LazyConstructAndRegisterSingleton<INMFirebaseAnalyticsService, NMFirebaseAnalyticsService>();
	}
}
