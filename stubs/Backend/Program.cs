// Stand-in for the app's backend servers (not to be had here): starts BackendServer on 127.0.0.1
// until Ctrl+C. Arguments: --port N (else ZENDATRA_BACKEND_PORT, else 5080), --sql FILE (else
// ZENDATRA_BACKEND_SQL, else the app's Assets/database.sql), --db-version V (else
// ZENDATRA_BACKEND_DB_VERSION, else 2).
using System;
using System.Globalization;
using System.Threading;

namespace ZendaTra.Backend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = Environment.GetEnvironmentVariable("ZENDATRA_BACKEND_PORT");
            string sql = null, version = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = args[i + 1]; break;
                    case "--sql": sql = args[i + 1]; break;
                    case "--db-version": version = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("Usage: Backend [--port N] [--sql FILE] [--db-version V]");
                        return 2;
                }
            }

            var server = new BackendServer(sql, version);
            server.Start(string.IsNullOrEmpty(port) ? 5080 : int.Parse(port, CultureInfo.InvariantCulture));
            Console.Error.WriteLine("Backend stand-in listening on " + server.Url + " (Ctrl+C stops it)");

            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.Wait();
            server.Stop();
            return 0;
        }
    }
}
