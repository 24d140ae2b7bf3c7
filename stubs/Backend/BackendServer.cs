// Stand-in for the app's backend servers (not to be had here): the bottle-database update service
// and the Event Hub that receives usage events, as one small HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using SQLite;

namespace ZendaTra.Backend
{
    /// <summary>
    /// Serves GET database/update-info, GET database/database.db, POST eventhub/{hub}/messages
    /// (checked against the shared access signature) and GET images/{name}.png. Settings left null
    /// are read from the environment variables the app uses, else the app's defaults.
    /// </summary>
    public class BackendServer
    {
        private readonly string _sqlPath;
        private readonly string _databaseVersion;
        private readonly string _sasKeyName;
        private readonly string _sasKey;
        private readonly List<string> _events = new List<string>();
        private readonly byte[] _placeholderPng = MakePlaceholderPng();
        private HttpListener _listener;
        private byte[] _database;

        public BackendServer(string sqlPath = null, string databaseVersion = null, string sasKeyName = null, string sasKey = null)
        {
            _sqlPath = sqlPath ?? Setting("ZENDATRA_BACKEND_SQL", typeof(BackendServer).Assembly
                .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "DatabaseSql").Value);
            _databaseVersion = databaseVersion ?? Setting("ZENDATRA_BACKEND_DB_VERSION", "2");
            _sasKeyName = sasKeyName ?? Setting("ZENDATRA_SAS_KEY_NAME", "send");
            _sasKey = sasKey ?? Setting("ZENDATRA_SAS_KEY", "local-test-key");
        }

        /// <summary>
        /// The base URL it listens on, ending with a slash, e.g. http://127.0.0.1:5080/.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// The bodies of the accepted events, each as one line of JSON, in the order received.
        /// </summary>
        public IList<string> Events
        {
            get { lock (_events) { return _events.ToArray(); } }
        }

        /// <summary>
        /// Makes the bottle database and starts listening; port 0 picks a free port.
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            _database = MakeDatabase();
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(() => Listen());
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    return;
                }
                var unused = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            try
            {
                if (request.HttpMethod == "GET" && path == "/database/update-info")
                {
                    var info = new[] { new Dictionary<string, object> {
                        { "version", int.Parse(_databaseVersion, CultureInfo.InvariantCulture) },
                        { "url", Url + "database/database.db" },
                        { "date", DateTime.Today.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) } } };
                    Send(response, 200, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(info)));
                }
                else if (request.HttpMethod == "GET" && path == "/database/database.db")
                {
                    Send(response, 200, "application/octet-stream", _database);
                }
                else if (request.HttpMethod == "GET" && path.StartsWith("/images/") && path.EndsWith(".png"))
                {
                    Send(response, 200, "image/png", _placeholderPng);
                }
                else if (request.HttpMethod == "POST" && path.StartsWith("/eventhub/") && path.EndsWith("/messages"))
                {
                    if (!IsSignatureValid(request.Headers["Authorization"], path))
                    {
                        Send(response, 401, null, null);
                        return;
                    }
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    string line;
                    try
                    {
                        // A body that is not JSON gets 400 here, while Event Hubs itself accepts
                        // any bytes as an event body.
                        using (var json = JsonDocument.Parse(body))
                        {
                            line = JsonSerializer.Serialize(json.RootElement);
                        }
                    }
                    catch (JsonException)
                    {
                        Send(response, 400, null, null);
                        return;
                    }
                    lock (_events)
                    {
                        _events.Add(line);
                        Console.WriteLine(line);
                    }
                    Send(response, 201, null, null);
                }
                else
                {
                    Send(response, 404, null, null);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Backend: " + ex.Message);
                Send(response, 500, null, null);
            }
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            if (contentType != null)
            {
                response.ContentType = contentType;
            }
            response.ContentLength64 = body == null ? 0 : body.Length;
            if (body != null)
            {
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }

        /// <summary>
        /// Event Hub scheme: "SharedAccessSignature sr=&amp;sig=&amp;se=&amp;skn=", where sig is the
        /// Base64 HMAC-SHA256 with the key over the URL-encoded resource URI (sr as sent), a line
        /// feed and the expiry in Unix seconds. The key name must match, the expiry must lie ahead
        /// and the resource must be the path the request goes to or a parent of it.
        /// </summary>
        private bool IsSignatureValid(string authorization, string requestPath)
        {
            const string Scheme = "SharedAccessSignature ";
            if (authorization == null || !authorization.StartsWith(Scheme, StringComparison.Ordinal))
            {
                return false;
            }
            var fields = new Dictionary<string, string>();
            foreach (var pair in authorization.Substring(Scheme.Length).Split('&'))
            {
                var at = pair.IndexOf('=');
                if (at > 0)
                {
                    fields[pair.Substring(0, at)] = pair.Substring(at + 1);
                }
            }
            string sr, sig, se, skn;
            long expiry;
            Uri resource;
            if (!fields.TryGetValue("sr", out sr) || !fields.TryGetValue("sig", out sig)
                || !fields.TryGetValue("se", out se) || !fields.TryGetValue("skn", out skn)
                || skn != _sasKeyName
                || !long.TryParse(se, NumberStyles.None, CultureInfo.InvariantCulture, out expiry)
                || expiry <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                || !Uri.TryCreate(WebUtility.UrlDecode(sr), UriKind.Absolute, out resource)
                || !(requestPath + "/").StartsWith(resource.AbsolutePath.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            byte[] expected;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_sasKey)))
            {
                expected = hmac.ComputeHash(Encoding.UTF8.GetBytes(sr + "\n" + se));
            }
            byte[] given;
            try
            {
                given = Convert.FromBase64String(WebUtility.UrlDecode(sig));
            }
            catch (FormatException)
            {
                return false;
            }
            return CryptographicOperations.FixedTimeEquals(expected, given);
        }

        /// <summary>
        /// The app's bundled bottle database, with a newer version and the image URLs on this server.
        /// </summary>
        private byte[] MakeDatabase()
        {
            var file = Path.Combine(Path.GetTempPath(), "zendatra-backend-" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                using (var connection = new SQLiteConnection(file))
                {
                    string error;
                    if (SQLitePCL.raw.sqlite3_exec(connection.Handle, File.ReadAllText(_sqlPath), out error) != SQLitePCL.raw.SQLITE_OK)
                    {
                        throw new InvalidOperationException("database.sql: " + error);
                    }
                    var date = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    if (connection.Execute("UPDATE VersionInfo SET DB_Version = ?, Date = ?", _databaseVersion, date) == 0)
                    {
                        connection.Execute("INSERT INTO VersionInfo (DB_Version, Date) VALUES (?, ?)", _databaseVersion, date);
                    }
                    connection.Execute("UPDATE BottleTypes SET ImageURL = ? || substr(ImageURL, instr(ImageURL, '/images/') + 1) WHERE instr(ImageURL, '/images/') > 0", Url);
                }
                return File.ReadAllBytes(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A 1x1 light-grey PNG: signature, IHDR, one zlib-compressed IDAT row, IEND.
        /// </summary>
        private static byte[] MakePlaceholderPng()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            WriteChunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 });
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                zlib.Write(new byte[] { 0, 0xDD, 0xDD, 0xDD }, 0, 4);
            }
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            WriteBigEndian(png, (uint)data.Length);
            png.Write(typeAndData, 0, typeAndData.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var b in typeAndData)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteBigEndian(png, ~crc);
        }

        private static void WriteBigEndian(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        private static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
