using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using QuasaDex.Misc.Core.App;
using QuasaDex.Misc.Core.Device;
using ZendaTra.Core.Services;

namespace ZendaTra.Core
{
    /// <summary>
    /// The app: registers the core's services, runs the start-up work and starts with RootViewModel.
    /// </summary>
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // Every service is built once, on first use; the stateful ones (connection, device
            // data, device process, tracking process, device configuration) rely on that.
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            Mvx.LazyConstructAndRegisterSingleton<IMoveBundledDatabaseToPlatformStorage, MoveBundledDatabaseToPlatformStorage>();

            RunStartUpWork();

            RegisterAppStart<RootViewModel>();
        }

        /// <summary>
        /// The bundled database is copied before any table is read, and the tracking device id
        /// exists before the first event is tracked.
        /// </summary>
        private void RunStartUpWork()
        {
            var moveBundledDatabase = Mvx.Resolve<IMoveBundledDatabaseToPlatformStorage>();
            if (!moveBundledDatabase.ExistsDatabaseInStorage())
            {
                moveBundledDatabase.MoveBundledDatabaseToStorage();
            }

            var userPreferencesService = Mvx.Resolve<IUserPreferencesService>();
            var trackingProcessService = Mvx.Resolve<ITrackingProcessService>();
            if (!userPreferencesService.WasTrackingPreparedOnFirstLaunch)
            {
                Mvx.Resolve<ICleanUpSecurePreferencesService>().RemoveAllSecurePreferences();
                Task.Run(() => trackingProcessService.GenerateAndStoreDeviceIdIfNecessary()).GetAwaiter().GetResult();
                userPreferencesService.WasTrackingPreparedOnFirstLaunch = true;
            }

            Mvx.Resolve<IUserDataAnalyticsService>().Initialize();

            var deviceInfoService = Mvx.Resolve<INMDeviceInfoService>();
            var appInfoService = Mvx.Resolve<INMAppInfoService>();
            Mvx.Resolve<ITrackingService>().TrackMobileDeviceInfo(
                deviceInfoService.ModelManufacturerName,
                deviceInfoService.Model,
                deviceInfoService.OSName,
                deviceInfoService.OSVersion,
                appInfoService.CurrentVersionName,
                appInfoService.CurrentVersionCode);

            Task.Run(() => trackingProcessService.ProcessPendingEvents());
        }
    }
}
