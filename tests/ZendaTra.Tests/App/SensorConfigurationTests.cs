using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.Hosting;
using MvvmCross.Platform;
using QuasaDex.Bluetooth.Core;
using QuasaDex.Core.Core;
using QuasaDex.Security.Core.SecureStorage;
using Xunit;
using ZendaTra.Core;
using ZendaTra.TlcSensor;

namespace ZendaTra.Tests.App
{
    [Collection("Mvx")]
    public class SensorConfigurationTests
    {
        /// <summary>
        /// A sensor whose password was never set fails on every try: the app connects three times,
        /// then gives up and keeps no password for it (it stays unpaired).
        /// </summary>
        [Fact]
        public void ConfiguringASensorThatKeepsFailingTriesThreeTimesAndLeavesItUnpaired()
        {
            var sensor = new Sensor(new SensorSettings { Address = "C0:FF:EE:00:00:09", Name = "Broken", PairingMode = true });
            var settings = new HostSettings();
            settings.Peripherals.Add(sensor);
            using (AppRun.Start(withBackend: false, settings: settings))
            {
                var adapter = Mvx.Resolve<IBluetoothImplementation>().Adapter;
                var watch = Stopwatch.StartNew();
                while (!adapter.DiscoveredDevices.Any() && watch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(50);
                }
                var deviceId = adapter.DiscoveredDevices.Single().Id;

                var configuring = Mvx.Resolve<ITlcDeviceConnectionService>().ConfigureUnpairedTlcDeviceWithPredefinedBottleDefinition(deviceId, "Kitchen", 10);

                Assert.ThrowsAny<NMException>(() => configuring.GetAwaiter().GetResult());
                Assert.Equal(3, sensor.ConnectionCount);
                Assert.Null(Mvx.Resolve<INMSecureUserPreferencesService>().GetString(deviceId.ToString()));
            }
        }
    }
}
