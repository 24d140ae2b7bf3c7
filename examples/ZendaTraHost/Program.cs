using System;
using System.IO;
using Android.Hosting;

namespace ZendaTraHost
{
    /// <summary>
    /// Does the host's part: starts the app as Android does (ZendaTraApplication, then the launcher
    /// activity) on the Android stand-in, then reads what a person does from standard input, one
    /// command a line, and prints the screen after each.
    /// usage: ZendaTraHost [--data FOLDER]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var appFolder = Path.Combine(AppContext.BaseDirectory);
            var dataFolder = args.Length > 1 && args[0] == "--data" ? args[1] : Path.Combine(Path.GetTempPath(), "zendatra-host");

            var host = Host.Start(
                typeof(ZendaTra.UI.Droid.ZendaTraApplication).Assembly,
                Path.Combine(appFolder, "Resources"),
                Path.Combine(appFolder, "Assets"),
                dataFolder);
            Console.WriteLine(host.Screen());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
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
        }

        private static void Run(Host host, string[] words)
        {
            var argument = words.Length > 1 ? words[1] : null;
            var rest = words.Length > 2 ? words[2] : "";
            switch (words[0])
            {
                case "tap": host.Tap(words.Length > 2 ? argument + " " + rest : argument); break;
                case "row": host.Row(int.Parse(argument), words.Length > 2 ? rest : null); break;
                case "type": host.Type(argument, rest); break;
                case "switch": host.Switch(argument, rest == "on"); break;
                case "menu": host.Menu(argument); break;
                case "back": host.Back(); break;
                case "dialog": host.Dialog(words.Length > 2 ? argument + " " + rest : argument); break;
                case "wait": host.Wait(int.Parse(argument)); break;
                case "bluetooth": host.SetBluetooth(argument == "on"); break;
                case "location": host.SetLocation(argument == "on"); break;
                case "screen": break;
                default: throw new ArgumentException("unknown command " + words[0]);
            }
        }
    }
}
