/*
 * Runs the app for one test. Start picks a base URL: either an in-process BackendServer on a free
 * port, or a loopback port that was free and then closed, so that every request fails. It passes
 * the update and event hub addresses through environment variables and launches a Host on a new
 * temp data folder. Restart launches again on that same folder, so stored data survives. WaitFor
 * polls the printed screen, and Dispose stops the host and backend and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.Hosting;
using ZendaTra.Backend;

namespace ZendaTra.Tests.App
{
    /// <summary>
    /// Starts the app as Android does (ZendaTraApplication, then the launcher) on the host stand-in,
    /// with its settings pointed at a backend stand-in on this machine, or at a closed local port.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        private AppRun(string dataFolder, BackendServer backend)
        {
            DataFolder = dataFolder;
            Backend = backend;
        }

        public Host Host { get; private set; }
        public string DataFolder { get; }
        public BackendServer Backend { get; }

        public static AppRun Start(bool withBackend = true, string dataFolder = null, HostSettings settings = null)
        {
            BackendServer backend = null;
            string baseUrl;
            if (withBackend)
            {
                backend = new BackendServer();
                backend.Start(0);
                baseUrl = backend.Url;
            }
            else
            {
                // Port 0 lets the system choose a free port, and stopping the listener leaves it
                // closed, so requests to this URL are refused.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                baseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
                listener.Stop();
            }
            // Process-wide variables that must be set before the host starts; they stay in force
            // until the next Start overwrites them.
            Environment.SetEnvironmentVariable("ZENDATRA_DATABASE_UPDATE_INFO_URL", baseUrl + "database/update-info");
            Environment.SetEnvironmentVariable("ZENDATRA_EVENT_HUB_BASE_URL", baseUrl + "eventhub/");

            // A given dataFolder lets a test launch on earlier app data; otherwise each run gets
            // its own unique temp folder.
            var run = new AppRun(dataFolder ?? Path.Combine(Path.GetTempPath(), "zendatra-test-" + Guid.NewGuid()), backend);
            run.Restart(settings);
            return run;
        }

        /// <summary>Starts the app again on the same app-data folder, as a new launch does.</summary>
        public void Restart(HostSettings settings = null)
        {
            var appFolder = AppContext.BaseDirectory;
            // Each call replaces Host with a new launch that reads Resources and Assets from the
            // test output folder.
            Host = Host.Start(typeof(ZendaTra.UI.Droid.ZendaTraApplication).Assembly,
                Path.Combine(appFolder, "Resources"), Path.Combine(appFolder, "Assets"), DataFolder, settings);
        }

        public string Screen => Host.Screen();

        /// <summary>Waits until the printed screen shows the text; returns the screen.</summary>
        public string WaitFor(string text, int timeoutMilliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            var screen = Screen;
            while (!screen.Contains(text))
            {
                // The timeout is checked before each 50 ms sleep, and the exception carries the
                // last screen seen.
                if (watch.ElapsedMilliseconds > timeoutMilliseconds)
                {
                    throw new TimeoutException("The screen never showed \"" + text + "\":\n" + screen);
                }
                Thread.Sleep(50);
                screen = Screen;
            }
            return screen;
        }

        public void Dispose()
        {
            Host.Dispose();
            Backend?.Stop();
            // Any IOException is swallowed, including a folder that is already gone
            // (DirectoryNotFoundException derives from IOException).
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
