/*
 * Reads options into host settings and a sensor list, starts the host and prints its screen, then
 * treats each input line as one command. After every command it prints any error after "! ", the
 * command itself after "> ", and then the screen. It then goes on to the next line, so a script
 * runs past a failing command. The sensor list is shared by the save handlers, the commands and
 * the final save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Hosting;
using ZendaTra.TlcSensor;

namespace ZendaTraHost
{
    /// <summary>
    /// Does the host's part: starts the app as Android does (ZendaTraApplication, then the launcher
    /// activity) on the Android stand-in, then reads what a person does from standard input, one
    /// command a line, and prints the screen after each. The simulated sensors of the --sensors file
    /// are near the phone; `sensor ID on|off|level PERCENT|battery PERCENT` changes one. What the
    /// sensors store is kept in the data folder's sensors-state.json, for the next run.
    /// usage: ZendaTraHost [--data FOLDER] [--sensors FILE.json] [--language CODE]
    /// [--unhandled INTENT-ACTION]... [--deny-permissions]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Stays empty without --sensors, so every sensor command then fails with no sensor.
        /// </summary>
        private static IList<Sensor> _sensors = new List<Sensor>();

        public static void Main(string[] args)
        {
            var appFolder = Path.Combine(AppContext.BaseDirectory);
            var dataFolder = Path.Combine(Path.GetTempPath(), "zendatra-host");
            string sensorsFile = null;
            var settings = new HostSettings();
            for (var i = 0; i < args.Length; i++)
            {
                // Unknown arguments are skipped; each option that has a value takes the next
                // argument, and --unhandled may be repeated.
                switch (args[i])
                {
                    case "--data": dataFolder = args[++i]; break;
                    case "--sensors": sensorsFile = args[++i]; break;
                    case "--language": settings.Language = args[++i]; break;
                    case "--unhandled": settings.UnhandledIntentActions.Add(args[++i]); break;
                    case "--deny-permissions": settings.GrantPermissionsWhenAsked = false; break;
                }
            }
            var sensorsState = Path.Combine(dataFolder, "sensors-state.json");
            // The data folder is created only when a sensors file is given, since that file's
            // state is kept there.
            if (sensorsFile != null)
            {
                Directory.CreateDirectory(dataFolder);
                _sensors = Sensor.Load(sensorsFile, sensorsState);
            }
            foreach (var sensor in _sensors)
            {
                settings.Peripherals.Add(sensor);
                // Whenever any sensor stores something, the saved state of all sensors is
                // rewritten.
                sensor.Stored += (s, e) => Sensor.Save(_sensors, sensorsState);
            }

            var host = Host.Start(
                typeof(ZendaTra.UI.Droid.ZendaTraApplication).Assembly,
                Path.Combine(appFolder, "Resources"),
                Path.Combine(appFolder, "Assets"),
                dataFolder,
                settings);
            Console.WriteLine(host.Screen());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The line splits into at most three pieces, the last keeping its spaces, so "type
                // Notes two words" gives type, Notes and "two words". Lines starting with # are
                // skipped with no output.
                var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    Run(host, words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.GetType().Name + ": " + e.Message);
                }
                Console.WriteLine("> " + line.Trim());
                Console.WriteLine(host.Screen());
            }
            host.Dispose();
            // Saves once more after the host has been disposed.
            if (sensorsFile != null)
            {
                Sensor.Save(_sensors, sensorsState);
            }
        }

        private static void Run(Host host, string[] words)
        {
            // rest is empty when there is no third word, so "switch Sound" turns that switch off.
            var argument = words.Length > 1 ? words[1] : null;
            var rest = words.Length > 2 ? words[2] : "";
            switch (words[0])
            {
                // tap and dialog join the second and third pieces again, so labels with spaces
                // pass whole; row passes null when no text follows the number.
                case "tap": host.Tap(words.Length > 2 ? argument + " " + rest : argument); break;
                // A number that fails to parse throws, and Main prints the error.
                case "row": host.Row(int.Parse(argument), words.Length > 2 ? rest : null); break;
                case "type": host.Type(argument, rest); break;
                case "switch": host.Switch(argument, rest == "on"); break;
                case "menu": host.Menu(argument); break;
                case "back": host.Back(); break;
                case "dialog": host.Dialog(words.Length > 2 ? argument + " " + rest : argument); break;
                case "wait": host.Wait(int.Parse(argument)); break;
                // For bluetooth and location, anything but "on", even a missing word, turns it
                // off.
                case "bluetooth": host.SetBluetooth(argument == "on"); break;
                case "location": host.SetLocation(argument == "on"); break;
                // An empty rest splits into one empty string, which reaches the usage error in
                // ChangeSensor.
                case "sensor": ChangeSensor(host, argument, rest.Split(' ')); break;
                case "touch": host.MultiTouch(argument, int.Parse(rest)); break;
                case "link": host.Link(argument); break;
                // Does nothing, since the screen is printed after every command anyway.
                case "screen": break;
                default: throw new ArgumentException("unknown command " + words[0]);
            }
        }

        /// <summary>Changes a sensor as the world does, then lets its next advertisement reach the app.</summary>
        private static void ChangeSensor(Host host, string id, string[] change)
        {
            var sensor = _sensors.FirstOrDefault(s => s.Id == id) ?? throw new ArgumentException("no sensor " + id);
            switch (change[0])
            {
                case "on": sensor.IsOn = true; break;
                case "off": sensor.IsOn = false; break;
                case "level": sensor.Level = int.Parse(change[1]); break;
                case "battery": sensor.Battery = int.Parse(change[1]); break;
                default: throw new ArgumentException("sensor " + id + " on|off|level PERCENT|battery PERCENT");
            }
            // Waits even when the change altered nothing, such as turning on a sensor that is
            // already on.
            host.Wait(500);
        }
    }
}
