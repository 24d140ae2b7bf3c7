/*
 * Wires this app's Android services into the MvvmCross setup. The fragment-host presenter is built
 * lazily as a singleton and handed to MvvmCross as the view presenter. The lifetime monitor is
 * also registered as the application-state monitor, and a single view model cache is registered
 * after the base platform services. The plugin registers the runtime-permission services when it
 * is loaded.
 */
using Android.App;
using Android.Content;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Plugins;
using QuasaDex.Core.Core;
using QuasaDex.Core.Droid.Fragging;

namespace QuasaDex.Core.Droid
{
    public abstract class NMAndroidSetup : MvxAndroidSetup
    {
        protected NMAndroidSetup(Context applicationContext)
            : base(applicationContext)
        {
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            // The presenter is registered under its interface so that activities can resolve this
            // same instance later and register themselves as fragment hosts.
            Mvx.LazyConstructAndRegisterSingleton<INMSupportFragmentHostsSupportingPresenter, NMSupportFragmentHostsSupportingPresenter>();
            return Mvx.Resolve<INMSupportFragmentHostsSupportingPresenter>();
        }

        protected override MvxAndroidLifetimeMonitor CreateLifetimeMonitor()
        {
            NMAndroidLifetimeMonitor nmLifetimeMonitor = new NMAndroidLifetimeMonitor();
            // One object serves two roles: it is returned to MvvmCross as the lifetime monitor and
            // is also resolvable as INMAndroidApplicationStateMonitor, so both share one state.
            Mvx.RegisterSingleton<INMAndroidApplicationStateMonitor>(nmLifetimeMonitor);

            return nmLifetimeMonitor;
        }

        protected override void InitializePlatformServices()
        {
            base.InitializePlatformServices();

            // This is registered after the base call, so it is in place once the base platform
            // services have been set up.
            NMSingleViewModelCache mvxSingleViewModelCache = new NMSingleViewModelCache();
            Mvx.RegisterSingleton<IMvxSingleViewModelCache>(mvxSingleViewModelCache);
        }
    }

    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            // The native permissions service is constructed right away, while the permission
            // service below is only built the first time it is resolved.
            Mvx.ConstructAndRegisterSingleton<INMNativeRuntimePermissionsService, NMNativeRuntimePermissionsService>();
            Mvx.LazyConstructAndRegisterSingleton<INMPermissionService, NMPermissionService>();
        }
    }
}
