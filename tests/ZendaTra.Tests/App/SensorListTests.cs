using System;
using System.IO;
using System.Linq;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using Xunit;
using ZendaTra.Core;
using ZendaTra.TlcSensor;

namespace ZendaTra.Tests.App
{
    /// <summary>Paired sensors: the live list, its refresh, the detail screen, and the missing serial number.</summary>
    [Collection("Mvx")]
    public class SensorListTests
    {
        [Fact]
        public void ListShowsLiveValues_LowBatteryAlertsOnce_SwitchedOffSensorTurnsMissing()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            using (var run = SensorSteps.Start(kitchen, SensorSteps.NewSensor("02")))
            {
                SensorSteps.Pair(run, "TLC 01", "Kitchen");
                kitchen.Level = 50;
                run.WaitFor("paired_device_level \"50 %\"");

                kitchen.Battery = 5;
                run.WaitFor("Battery low");
                run.Host.Dialog("OK");
                kitchen.Battery = 4;
                run.WaitFor("paired_device_battery \"4\"");
                Assert.DoesNotContain("Battery low", run.Host.Wait(500).Screen());

                kitchen.IsOn = false;
                SensorSteps.Until(() => !run.Screen.Contains("paired_device_level"));
                run.Host.Tap("Kitchen");
                run.WaitFor("No connection");
                run.Host.Back();
                var screen = run.WaitFor("Out of range");
                Assert.Contains("missing_device_name \"Kitchen\"", screen);
            }
        }

        /// <summary>Readings the advertisements do not tell yet reach the cards through the refresh's measurements.</summary>
        [Fact]
        public void RefreshMeasuresEveryInRangeSensor()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.Settings("01");
            var garden = SensorSteps.Settings("02");
            using (var run = SensorSteps.Start(new Sensor(kitchen), new Sensor(garden)))
            {
                SensorSteps.Pair(run, "TLC 01", "Kitchen");
                SensorSteps.Pair(run, "TLC 02", "Garden");
                kitchen.Level = 30;
                garden.Level = 20;
                Assert.DoesNotContain("\"30 %\"", run.Host.Wait(600).Screen());

                run.Host.Tap("paired_devices_refresh");

                run.WaitFor("paired_device_level \"30 %\"");
                run.WaitFor("paired_device_level \"20 %\"");
            }
        }

        [Fact]
        public void DetailShowsTheConfiguration_InitialisesMeasurement_EditsTheCylinder_Deletes()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            using (var run = SensorSteps.Start(kitchen, SensorSteps.NewSensor("02")))
            {
                SensorSteps.Pair(run, "TLC 01", "Kitchen");
                run.Host.Tap("Kitchen");
                var screen = run.WaitFor("Edit cylinder");
                Assert.Contains("Title: Kitchen", screen);
                Assert.Contains("detail_bottle_type \"Propane 11 kg\"", screen);
                Assert.Contains("detail_level \"80 %\"", screen);

                var connections = kitchen.ConnectionCount;
                run.Host.Tap("detail_initialize_measurement");
                run.WaitFor("Mount the level control on a full cylinder");
                run.Host.Dialog("OK");
                SensorSteps.Until(() => kitchen.ConnectionCount == connections + 1);

                run.Host.Tap("detail_edit_cylinder");
                run.WaitFor("Activity: ConfigureDeviceHostView");
                run.Host.Tap("Propane 5 kg").Menu("save_device_configuration");
                run.WaitFor("detail_bottle_type \"Propane 5 kg\"");
                Assert.Equal(11, kitchen.BottleType);

                run.Host.Menu("menu_delete");
                run.WaitFor("Delete level control");
                run.Host.Dialog("Delete");
                screen = run.WaitFor("No level controls");
                Assert.DoesNotContain("Kitchen", screen);
            }
        }

        [Fact]
        public void ASensorWithoutSerialNumberOrSystemIdGetsThemReadAndStored()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            using (var run = SensorSteps.Start(kitchen, SensorSteps.NewSensor("02")))
            {
                SensorSteps.Pair(run, "TLC 01", "Kitchen");
                var cache = Mvx.Resolve<ITlcDeviceDataService>();
                kitchen.IsOn = false;
                run.Host.Wait(1000);
                var device = cache.GetAllCachedTlcDevices().Result.Single();
                device.SerialNumber = "";
                device.SystemId = "";
                cache.AddDeviceToCache(device).Wait();
                var connections = kitchen.ConnectionCount;

                kitchen.IsOn = true;

                SensorSteps.Until(() => cache.GetTlcDevice(device.Id.ToString()).Result.SerialNumber == "SN-01");
                Assert.False(string.IsNullOrEmpty(cache.GetTlcDevice(device.Id.ToString()).Result.SystemId));
                Assert.True(kitchen.ConnectionCount > connections);
            }
        }

        /// <summary>
        /// Files an interrupted save leaves among the cached sensors (a device file left empty, a
        /// copy still in its temp file) neither empty nor double the list.
        /// </summary>
        [Fact]
        public void LeftoverCacheFilesNeitherEmptyNorDoubleTheList()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            using (var run = SensorSteps.Start(kitchen, SensorSteps.NewSensor("02")))
            {
                SensorSteps.Pair(run, "TLC 01", "Kitchen");
                kitchen.IsOn = false;
                run.Host.Wait(1000);
                var folder = Path.Combine(run.DataFolder, "files", "tlc_devices");
                File.Copy(Directory.GetFiles(folder).Single(), Path.Combine(folder, "temp_tlc_device_" + Guid.NewGuid()));
                File.WriteAllText(Path.Combine(folder, "tlc_device_" + Guid.NewGuid()), "");

                run.Restart();

                var screen = run.WaitFor("missing_device_name \"Kitchen\"");
                Assert.Single(screen.Split('\n'), line => line.Contains("Kitchen"));
            }
        }
    }
}
