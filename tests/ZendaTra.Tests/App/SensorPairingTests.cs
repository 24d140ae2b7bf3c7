/*
 * Drives the app through its add-sensor flow against simulated Bluetooth sensors, then checks both
 * what the screens show and what each sensor ends up storing. Every test builds a fresh container
 * and starts an AppRun through SensorSteps with the sensors that are near the phone. It then taps,
 * types and waits on screen text, so the steps must follow the order in which the screens appear.
 * SensorSteps.Settings derives every sensor field from a two-digit number, and a sensor out of
 * pairing mode is set up like a configured one. Assertions on Sensor properties read what the
 * configuration wrote to the simulated device.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Android.Hosting;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using QuasaDex.Core.Droid;
using Xunit;
using ZendaTra.Core;
using ZendaTra.TlcSensor;

namespace ZendaTra.Tests.App
{
    /// <summary>Adding a sensor: the scan list, configuring a new sensor, and the rules the configuration rests on.</summary>
    [Collection("Mvx")]
    public class SensorPairingTests
    {
        [Fact]
        public void ScanListsTheSensorsInPairingMode_BluetoothOrLocationOffSaysWhy_FourPairedAreFull()
        {
            // Each test starts with an empty container. The shared "Mvx" collection keeps these
            // tests from running at the same time as the others in it, since the container is
            // global.
            MvxIoCProvider.Initialize();
            // TLC 03 is near but not in pairing mode, so the scan list must leave it out while TLC
            // 01 and TLC 02 show.
            using (var run = SensorSteps.Start(SensorSteps.NewSensor("01"), SensorSteps.NewSensor("02"), SensorSteps.NewSensor("03", pairing: false)))
            {
                run.Host.Tap("paired_devices_add");
                run.WaitFor("Level control TLC 01");
                // The screen is captured after TLC 02 has appeared, so the scan has had time to
                // list the pairing sensors before TLC 03 is checked as absent.
                var screen = run.WaitFor("Level control TLC 02");
                Assert.DoesNotContain("TLC 03", screen);

                // With Bluetooth off, the list gives way to the reason. Turning Bluetooth back on
                // must bring the sensors back before location is tested, so each switch is checked
                // on its own.
                run.Host.SetBluetooth(false);
                screen = run.WaitFor("Turn on Bluetooth to find level controls.");
                Assert.DoesNotContain("TLC 01", screen);
                run.Host.SetBluetooth(true);
                run.WaitFor("Level control TLC 01");
                run.Host.SetLocation(false);
                screen = run.WaitFor("Turn on location to find level controls.");
                Assert.DoesNotContain("TLC 01", screen);
                // Location is switched back on before the restart, so the restarted app finds both
                // switches on.
                run.Host.SetLocation(true);

                // Four devices written straight into the cache fill the list to its limit without
                // going through pairing; the restart makes the app read them back.
                var cache = Mvx.Resolve<ITlcDeviceDataService>();
                for (var i = 1; i <= 4; i++)
                {
                    cache.AddDeviceToCache(new PairedTlcDevice(Guid.NewGuid(), "Cylinder " + i, 50, 5500, 90, 20, 10, MeasurementQuality.Good, SignalStrength.Good, DateTime.UtcNow, 11000)).Wait();
                }
                run.Restart();
                // "Cylinder 4" on screen shows the restarted list has loaded the whole cache.
                run.WaitFor("Cylinder 4");
                run.Host.Tap("paired_devices_add");
                // With four paired, the add button shows the limit message instead of the scan,
                // and the title shows the message appears over the list.
                screen = run.WaitFor("You can pair up to four level controls.");
                Assert.Contains("Title: My level controls", screen);
            }
        }

        [Fact]
        public void ConfiguringANewSensorWithPickersWritesItAndTheListShowsItsReadings()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            using (var run = OpenCustomCylinderConfiguration(kitchen))
            {
                // The weight picker takes whole kilograms here; the 11 entered is stored as 11000
                // (see the assert below), so the sensor keeps thousandths of a kilogram.
                run.Host.Tap("weight_kg_value").Type("number_picker_weight_integer", "11").Dialog("OK");
                run.Host.Tap("level_value").Type("number_picker_level", "40%").Dialog("OK");
                run.Host.Tap("gas_type_value").Tap("Propane").Dialog("OK");

                // Saving writes the configuration to the sensor and returns to the list, which
                // shows the name and the level chosen in the picker.
                run.Host.Type("configure_name", "Kitchen").Menu("save_device_configuration");

                run.WaitFor("paired_device_name \"Kitchen\"");
                run.WaitFor("paired_device_level \"40 %\"");
                Assert.Equal("Kitchen", kitchen.Name);
                // A written sensor leaves pairing mode, as TLC 03 above shows, which keeps it out
                // of later scans.
                Assert.False(kitchen.IsInPairingMode);
                Assert.Equal(11000, kitchen.BottleWeight);
            }
        }

        /// <summary>
        /// Back on the configuration asks to quit; a sensor that refuses the configuration offers
        /// Retry (another full try of three connections) and Not now (back to the list, unpaired).
        /// </summary>
        [Fact]
        public void BackAsksToQuit_AFailingSensorOffersRetryAndNotNow()
        {
            MvxIoCProvider.Initialize();
            var broken = new Sensor(new SensorSettings { Address = "C0:FF:EE:00:00:09", Name = "Broken", PairingMode = true });
            using (var run = SensorSteps.Start(broken, SensorSteps.NewSensor("01")))
            {
                run.Host.Tap("paired_devices_add");
                run.WaitFor("Level control Broken");
                // Back on the configuration opens the quit prompt. Quit returns to the scan list,
                // where the sensor is still offered because nothing was written.
                run.Host.Tap("Level control Broken").Back();
                run.WaitFor("Quit configuration");
                run.Host.Dialog("Quit");
                run.WaitFor("Level control Broken");

                // A ready-made cylinder passes the form checks, so the save reaches the sensor,
                // which this sensor refuses.
                run.Host.Tap("Level control Broken").Tap("country_select_name").Tap("Germany").Tap("Propane 11 kg");
                run.Host.Menu("save_device_configuration");
                // One try makes three connections before the dialog appears, so the wait allows 20
                // s.
                run.WaitFor("Configuration failed", 20000);
                Assert.Equal(3, broken.ConnectionCount);
                run.Host.Dialog("Retry");
                // Retry runs another three connections, 3 + 3 = 6. Waiting for that count first
                // makes the next "Configuration failed" come from the retry, not from the dialog
                // just closed.
                SensorSteps.Until(() => broken.ConnectionCount == 6);
                run.WaitFor("Configuration failed", 20000);
                run.Host.Dialog("Not now");

                // Not now leaves the list empty because nothing was paired, and the sensor stays
                // in pairing mode.
                var screen = run.WaitFor("No level controls");
                Assert.DoesNotContain("Configuration failed", screen);
                Assert.True(broken.IsInPairingMode);
            }
        }

        /// <summary>
        /// The name is 1 to 12 ASCII letters, digits or spaces (blank counts as missing); a custom
        /// cylinder needs a weight and a level, and 0.1 kg with 1 % is enough.
        /// </summary>
        [Fact]
        public void NameAndCustomCylinderRules()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            using (var run = OpenCustomCylinderConfiguration(kitchen))
            {
                // Saving with an empty custom cylinder is refused before anything else is checked.
                run.Host.Menu("save_device_configuration");
                run.WaitFor("Incorrect values");
                run.Host.Dialog("OK");

                // 0 whole kilograms and fraction 1 give 0.1 kg, stored as 100 (see the assert
                // below). Together with 1 %, these are the smallest values the save must accept.
                run.Host.Tap("weight_kg_value").Type("number_picker_weight_integer", "0").Type("number_picker_weight_fraction", "1").Dialog("OK");
                run.Host.Tap("level_value").Type("number_picker_level", "1%").Dialog("OK");
                run.Host.Tap("gas_type_value").Tap("Butane").Dialog("OK");
                // "Thirteen char" has 13 characters, one over the limit, and "Küche" has a
                // non-ASCII letter. Three spaces trim to nothing and count as missing.
                foreach (var name in new[] { "Thirteen char", "Küche", "   " })
                {
                    run.Host.Type("configure_name", name).Menu("save_device_configuration");
                    // Blank names get their own message, so the expected text is chosen by
                    // trimming the name the same way.
                    run.WaitFor(name.Trim().Length == 0 ? "Name missing" : "Invalid name");
                    run.Host.Dialog("OK");
                }
                // "Twelve chars" has exactly 12 characters, the longest name allowed, and saving
                // it ends on the list.
                run.Host.Type("configure_name", "Twelve chars").Menu("save_device_configuration");

                run.WaitFor("paired_device_name \"Twelve chars\"");
                Assert.Equal(100, kitchen.BottleWeight);
                Assert.Equal(1, kitchen.Level);
            }
        }

        /// <summary>Starts with this sensor (TLC 01) and TLC 02 near the phone and opens TLC 01's configuration on Germany's custom cylinder.</summary>
        private static AppRun OpenCustomCylinderConfiguration(Sensor sensor)
        {
            // The caller owns the returned run and must dispose of it; both tests that use it do
            // so in a using block.
            var run = SensorSteps.Start(sensor, SensorSteps.NewSensor("02"));
            run.Host.Tap("paired_devices_add");
            run.WaitFor("Level control TLC 01");
            run.Host.Tap("Level control TLC 01").Tap("country_select_name").Tap("Germany").Tap("Custom cylinder");
            return run;
        }

        /// <summary>Asked for while no screen of the app is shown, the location permission is answered with its state, not never.</summary>
        [Fact]
        public void APermissionAskedWithNoScreenShownIsAnswered()
        {
            MvxIoCProvider.Initialize();
            // The host grants nothing when asked, so the request below must come back refused
            // rather than left open.
            using (var run = AppRun.Start(withBackend: false, settings: new HostSettings { GrantPermissionsWhenAsked = false }))
            {
                // Without a backend the start shows "Update failed". Closing it and pressing Back
                // leaves no activity on top, which the null check confirms.
                run.WaitFor("Update failed");
                run.Host.Dialog("OK").Back();
                Assert.Null(run.Host.TopActivity);

                var location = new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
                // The request goes out with no screen to show a prompt on. Wait(5000) fails the
                // test if no answer ever comes, and IsAllGranted is false since nothing was
                // granted.
                var response = run.Host.Call(() => Mvx.Resolve<INMNativeRuntimePermissionsService>().RequestPermissions(location));
                Assert.True(response.Wait(5000));
                Assert.False(response.Result.IsAllGranted);
            }
        }

        /// <summary>A cylinder picked for one country and left behind by a change of country is not saved.</summary>
        [Fact]
        public void ACylinderPickedForAnotherCountryIsNotSaved()
        {
            MvxIoCProvider.Initialize();
            var kitchen = SensorSteps.NewSensor("01");
            using (var run = SensorSteps.Start(kitchen, SensorSteps.NewSensor("02")))
            {
                run.Host.Tap("paired_devices_add");
                run.WaitFor("Level control TLC 01");
                run.Host.Tap("Level control TLC 01").Tap("country_select_name").Tap("Germany").Tap("Propane 11 kg");
                // Switching to France after picking a German cylinder drops that cylinder. The
                // save then stops at "No cylinder selected" and nothing is written, so the sensor
                // stays in pairing mode.
                run.Host.Tap("country_select_name").Tap("France").Menu("save_device_configuration");

                run.WaitFor("No cylinder selected");
                Assert.True(kitchen.IsInPairingMode);
            }
        }
    }

    /// <summary>The steps the sensor tests share.</summary>
    internal static class SensorSteps
    {
        /// <summary>A sensor "TLC nn" at C0:FF:EE:00:00:nn with a password, 80 % gas and 95 % battery.</summary>
        public static Sensor NewSensor(string number, bool pairing = true) => new Sensor(Settings(number, pairing));

        public static SensorSettings Settings(string number, bool pairing = true)
        {
            // Every field is built from the number: "01" gives name "TLC 01", serial "SN-01" and
            // an address ending in 01, so sensors with different numbers never clash. A sensor out
            // of pairing mode gets bottle type 10 and weight 11000; a pairing one starts at zero.
            return new SensorSettings
            {
                Address = "C0:FF:EE:00:00:" + number, Name = "TLC " + number, PairingMode = pairing, Password = "pw" + number + "Xy9z",
                Level = 80, Battery = 95, Serial = "SN-" + number, SystemId = "01-23-45-67-89-AB-CD-" + number,
                BottleType = pairing ? 0 : 10, BottleWeight = pairing ? 0 : 11000
            };
        }

        /// <summary>Starts the app with these sensors near the phone and answers the start's database alert.</summary>
        public static AppRun Start(params Sensor[] sensors)
        {
            // Sensors added to Peripherals are the ones the host reports as near the phone.
            var settings = new HostSettings();
            foreach (var sensor in sensors)
            {
                settings.Peripherals.Add(sensor);
            }
            var run = AppRun.Start(withBackend: false, settings: settings);
            // Without a backend the start's update fails, and that alert must be closed before
            // taps reach the screen behind it.
            run.WaitFor("Update failed");
            run.Host.Dialog("OK");
            return run;
        }

        /// <summary>Starts with this sensor (TLC 01) and TLC 02 near the phone and pairs TLC 01 as "Kitchen".</summary>
        public static AppRun StartWithKitchen(Sensor kitchen)
        {
            var run = Start(kitchen, NewSensor("02"));
            Pair(run, "TLC 01", "Kitchen");
            return run;
        }

        /// <summary>Adds the sensor from the scan list with Germany's 11 kg propane cylinder and this name.</summary>
        public static void Pair(AppRun run, string sensorName, string name)
        {
            run.Host.Tap("paired_devices_add");
            run.WaitFor("Level control " + sensorName);
            run.Host.Tap("Level control " + sensorName).Tap("country_select_name").Tap("Germany").Tap("Propane 11 kg");
            run.Host.Type("configure_name", name).Menu("save_device_configuration");
            // The new name on the list is the sign that the save has finished, so callers can go
            // on from the list.
            run.WaitFor("paired_device_name \"" + name + "\"");
        }

        public static void Until(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            // Polls every 50 ms until the condition holds, and throws once more than the timeout
            // has passed; with the default 10 s that is about 200 checks. The condition is checked
            // before the clock, so a condition that holds at the last check still passes.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMilliseconds)
                {
                    throw new TimeoutException("The condition never held.");
                }
                Thread.Sleep(50);
            }
        }
    }
}
