/*
 * End-to-end tests cover the paired-sensor list and the detail screen. Each test drives simulated
 * Bluetooth sensors built by SensorSteps on the headless host, taps and answers dialogs through
 * run.Host, and waits for text on the printed screen. A test changes sensor fields such as Level,
 * Battery and IsOn from its own thread while the app runs, then waits for the outcome with
 * run.WaitFor or SensorSteps.Until. Several tests also edit the cached device records or their
 * files directly and check how the app copes. FailingReadSensor wraps a sensor so that one
 * characteristic's reads fail, and it counts the links made, so a test can check that each
 * connection is closed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Hosting;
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
            // This runs at the start of each test, before its sensors are built.
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            using (var run = SensorSteps.StartWithKitchen(kitchen))
            {
                kitchen.Level = 50;
                run.WaitFor("paired_device_level \"50 %\"");

                // A battery value of 5 raises the low-battery alert. Dropping to 4 must still
                // update the card, and half a second later no second alert may be on screen.
                kitchen.Battery = 5;
                run.WaitFor("Battery low");
                run.Host.Dialog("OK");
                kitchen.Battery = 4;
                run.WaitFor("paired_device_battery \"4\"");
                Assert.DoesNotContain("Battery low", run.Host.Wait(500).Screen());

                // Once the sensor is off, its level row goes away and its detail screen reports no
                // connection. Back on the list, the sensor is shown as missing under its name.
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
                // The advertisements do not carry the new levels, so 600 ms later "30 %" is still
                // absent. Only the refresh below brings the values in.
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
            using (var run = SensorSteps.StartWithKitchen(kitchen))
            {
                run.Host.Tap("Kitchen");
                var screen = run.WaitFor("Edit cylinder");
                Assert.Contains("Title: Kitchen", screen);
                Assert.Contains("detail_bottle_type \"Propane 11 kg\"", screen);
                Assert.Contains("detail_level \"80 %\"", screen);

                // The initialisation must open exactly one new connection, and only after the
                // dialog is confirmed.
                var connections = kitchen.ConnectionCount;
                run.Host.Tap("detail_initialize_measurement");
                run.WaitFor("Mount the level control on a full cylinder");
                run.Host.Dialog("OK");
                SensorSteps.Until(() => kitchen.ConnectionCount == connections + 1);

                run.Host.Tap("detail_edit_cylinder");
                run.WaitFor("Activity: ConfigureDeviceHostView");
                run.Host.Tap("Propane 5 kg").Menu("save_device_configuration");
                run.WaitFor("detail_bottle_type \"Propane 5 kg\"");
                // The save must reach the sensor too, and the test checks its BottleType against
                // 11.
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
            using (var run = SensorSteps.StartWithKitchen(kitchen))
            {
                var cache = Mvx.Resolve<ITlcDeviceDataService>();
                // The sensor is switched off and given a second to settle before its cached record
                // is blanked and stored back. Its next appearance then finds the ids empty.
                kitchen.IsOn = false;
                run.Host.Wait(1000);
                var device = cache.GetAllCachedTlcDevices().Result.Single();
                device.SerialNumber = "";
                device.SystemId = "";
                cache.AddDeviceToCache(device).Wait();
                var connections = kitchen.ConnectionCount;

                kitchen.IsOn = true;

                // Turning the sensor on must lead to a connection that reads "SN-01" and a system
                // id and stores both in the cache.
                SensorSteps.Until(() => cache.GetTlcDevice(device.Id.ToString()).Result.SerialNumber == "SN-01");
                Assert.False(string.IsNullOrEmpty(cache.GetTlcDevice(device.Id.ToString()).Result.SystemId));
                Assert.True(kitchen.ConnectionCount > connections);
            }
        }

        /// <summary>A paired sensor the list does not hold yet (its cached record is gone) gets a row when it reports.</summary>
        [Fact]
        public void APairedSensorMissingFromTheEmptyListGetsARow()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            using (var run = SensorSteps.StartWithKitchen(kitchen))
            {
                kitchen.IsOn = false;
                run.Host.Wait(1000);
                var cache = Mvx.Resolve<ITlcDeviceDataService>();
                // The cached record is deleted while the sensor is off. Opening Instructions and
                // going back brings the list up again, now empty.
                cache.DeleteDeviceFromCache(cache.GetAllCachedTlcDevices().Result.Single().Id).Wait();
                run.Host.Tap("Instructions").Back();
                run.WaitFor("No level controls");

                kitchen.IsOn = true;

                var screen = run.WaitFor("paired_device_name \"Kitchen\"");
                Assert.DoesNotContain("No level controls", screen);
            }
        }

        /// <summary>An initialisation reads a temperature below zero; one that fails is shown.</summary>
        [Fact]
        public void InitialisingReadsATemperatureBelowZero_AFailureIsShown()
        {
            MvxIoCProvider.Initialize();
            var settings = SensorSteps.Settings("01");
            settings.Temperature = -5;
            var kitchen = new Sensor(settings);
            using (var run = SensorSteps.StartWithKitchen(kitchen))
            {
                var device = Mvx.Resolve<ITlcDeviceDataService>().GetAllCachedTlcDevices().Result.Single();
                // A direct call to the process service must return the negative temperature
                // unchanged.
                Assert.Equal(-5, Mvx.Resolve<ITlcDeviceProcessService>().InitializeMeasurement(device.Id).Result.Temperature);

                run.Host.Tap("Kitchen");
                run.WaitFor("Edit cylinder");
                run.Host.Tap("detail_initialize_measurement");
                run.WaitFor("Mount the level control on a full cylinder");
                // The sensor goes off after the dialog appears but before OK, so the
                // initialisation cannot connect. The 20 s wait leaves room for the failure to
                // reach the screen.
                kitchen.IsOn = false;
                run.Host.Dialog("OK");

                run.WaitFor("Dialog: No connection", 20000);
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
            using (var run = SensorSteps.StartWithKitchen(kitchen))
            {
                kitchen.IsOn = false;
                run.Host.Wait(1000);
                var folder = Path.Combine(run.DataFolder, "files", "tlc_devices");
                // Two leftovers are planted: a temp_-named copy of the only device file, and an
                // empty tlc_device_ file. After the restart, the list must still hold Kitchen
                // exactly once.
                File.Copy(Directory.GetFiles(folder).Single(), Path.Combine(folder, "temp_tlc_device_" + Guid.NewGuid()));
                File.WriteAllText(Path.Combine(folder, "tlc_device_" + Guid.NewGuid()), "");

                run.Restart();

                var screen = run.WaitFor("missing_device_name \"Kitchen\"");
                // Exactly one line of the printed screen may mention Kitchen, so neither leftover
                // file adds a second row.
                Assert.Single(screen.Split('\n'), line => line.Contains("Kitchen"));
            }
        }

        /// <summary>
        /// A read that fails after connecting (the measurement of a refresh or of a cylinder
        /// change, a missing serial number) still lets the sensor go.
        /// </summary>
        [Fact]
        public void AFailedReadAfterConnectingLetsTheSensorGo()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            var sensor = new FailingReadSensor(kitchen);
            var settings = new HostSettings();
            settings.Peripherals.Add(sensor);
            // The app is started directly rather than through StartWithKitchen, because the host
            // must see the wrapping FailingReadSensor and not the plain sensor.
            using (var run = AppRun.Start(withBackend: false, settings: settings))
            {
                run.WaitFor("Update failed");
                run.Host.Dialog("OK");
                SensorSteps.Pair(run, "TLC 01", "Kitchen");
                // From here on, reads of the measurement characteristic fail. The refresh must
                // make one more link and close it again despite the failed read.
                sensor.FailingRead = TlcConstants.MeasurementDataCharacteristicGuid;

                var links = sensor.Links;
                run.Host.Tap("paired_devices_refresh");
                SensorSteps.Until(() => sensor.Links == links + 1);
                SensorSteps.Until(() => sensor.OpenLinks == 0);

                run.Host.Tap("Kitchen");
                run.WaitFor("Edit cylinder");
                run.Host.Tap("detail_initialize_measurement");
                run.WaitFor("Mount the level control on a full cylinder");
                run.Host.Dialog("OK");
                // The initialisation is the second link after the baseline. Its failed read must
                // still end with no open link and a "No connection" dialog.
                SensorSteps.Until(() => sensor.Links == links + 2);
                SensorSteps.Until(() => sensor.OpenLinks == 0);
                run.WaitFor("Dialog: No connection");

                run.Host.Dialog("OK").Back();
                var cache = Mvx.Resolve<ITlcDeviceDataService>();
                kitchen.IsOn = false;
                run.Host.Wait(1000);
                var device = cache.GetAllCachedTlcDevices().Result.Single();
                device.SerialNumber = "";
                cache.AddDeviceToCache(device).Wait();
                // The blanked serial number makes the next appearance read it, and that read fails
                // now. This third link must also be closed.
                sensor.FailingRead = TlcConstants.SerialNumberCharacteristicGuid;
                kitchen.IsOn = true;
                SensorSteps.Until(() => sensor.Links == links + 3);
                SensorSteps.Until(() => sensor.OpenLinks == 0);
            }
        }

        /// <summary>A sensor whose reads of one characteristic fail; it counts the links made to it and those still open.</summary>
        private sealed class FailingReadSensor : ISimulatedPeripheral
        {
            private readonly Sensor _sensor;
            /// <summary>
            /// Both counters change on whatever threads the app connects on, so they are updated
            /// with Interlocked and read with Volatile from the test thread.
            /// </summary>
            private int _links;
            private int _openLinks;

            public FailingReadSensor(Sensor sensor)
            {
                _sensor = sensor;
            }

            public Guid FailingRead { get; set; }

            public int Links => Volatile.Read(ref _links);

            public int OpenLinks => Volatile.Read(ref _openLinks);

            public string Address => _sensor.Address;

            public string Name => _sensor.Name;

            public int Rssi => _sensor.Rssi;

            public bool IsOn => _sensor.IsOn;

            public byte[] Advertisement => _sensor.Advertisement;

            public IReadOnlyDictionary<Guid, Guid[]> Services => _sensor.Services;

            /// <summary>
            /// When the wrapped sensor gives no connection, this returns null and counts nothing.
            /// Only links that really opened raise both counters.
            /// </summary>
            public ISimulatedConnection Connect()
            {
                var link = _sensor.Connect();
                if (link == null)
                {
                    return null;
                }
                Interlocked.Increment(ref _links);
                Interlocked.Increment(ref _openLinks);
                return new Link(this, link);
            }

            private sealed class Link : ISimulatedConnection
            {
                private readonly FailingReadSensor _owner;
                private readonly ISimulatedConnection _link;

                public Link(FailingReadSensor owner, ISimulatedConnection link)
                {
                    _owner = owner;
                    _link = link;
                }

                /// <summary>
                /// A read of the failing characteristic returns null without reaching the wrapped
                /// sensor. Every other read and write passes through.
                /// </summary>
                public byte[] Read(Guid service, Guid characteristic) => characteristic == _owner.FailingRead ? null : _link.Read(service, characteristic);

                public bool Write(Guid service, Guid characteristic, byte[] value) => _link.Write(service, characteristic, value);

                /// <summary>
                /// The open count drops before the call is passed on, so a test waiting for zero
                /// open links sees every Disconnect the app made.
                /// </summary>
                public void Disconnect()
                {
                    Interlocked.Decrement(ref _owner._openLinks);
                    _link.Disconnect();
                }
            }
        }
    }
}
