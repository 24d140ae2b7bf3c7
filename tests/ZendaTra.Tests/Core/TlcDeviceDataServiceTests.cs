using System;
using System.IO;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Plugins.File;
using Xunit;
using ZendaTra.Core;

namespace ZendaTra.Tests.Core
{
    /// <summary>
    /// The paired-device cache: one JSON file per device in the app's file store.
    /// </summary>
    [Collection("Mvx")]
    public class TlcDeviceDataServiceTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "zendatra-devices-" + Guid.NewGuid());

        public void Dispose()
        {
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        [Fact]
        public async Task CachedDeviceIsWrittenReadBackAndDeleted()
        {
            MvxIoCProvider.Initialize();
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore(_root));
            var service = Mvx.IocConstruct<TlcDeviceDataService>();
            var id = Guid.NewGuid();
            var device = new PairedTlcDevice(id, "Kitchen", 55, 12300, 80, -5, 7, MeasurementQuality.Good, SignalStrength.Great,
                new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), "1.2", "3", 12, 11000, "SN-1", "AA-BB") { CountryCode = "DE" };

            await service.AddDeviceToCache(device);
            var read = await service.GetTlcDevice(id.ToString());
            var all = await service.GetAllCachedTlcDevices();

            Assert.True(File.Exists(Path.Combine(_root, "tlc_devices", "tlc_device_" + id)));
            Assert.Equal(new object[] { id, "Kitchen", 55, 12300, 80, -5, 7, MeasurementQuality.Good, "DE", "1.2", 12, 11000, "SN-1", "AA-BB" },
                new object[] { read.Id, read.Name, read.GasLevelInPercent, read.GasLevelInGram, read.BatteryLevel, read.Temperature, read.BottleType,
                    read.MeasurementQuality, read.CountryCode, read.FirmwareVersion, read.DatabaseVersion, read.BottleWeightInGram, read.SerialNumber, read.SystemId });
            Assert.Equal(SignalStrength.NoSignal, read.SignalStrength);
            Assert.Equal(id, Assert.Single(all).Id);

            await service.DeleteDeviceFromCache(id);

            Assert.Null(await service.GetTlcDevice(id.ToString()));
            Assert.Empty(await service.GetAllCachedTlcDevices());
        }
    }
}
