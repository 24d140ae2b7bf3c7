using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using QuasaDex.Network.Core.Http;
using QuasaDex.Security.Core.SecureStorage;
using Realms;
using Xunit;
using ZendaTra.Core;
using ZendaTra.Shared;

namespace ZendaTra.Tests.Core
{
    /// <summary>
    /// The tracking queue: events are stored in the Realm replacement, sent to the event hub (a
    /// local listener that checks the SAS token), and kept for a retry when the send fails.
    /// </summary>
    [Collection("Mvx")]
    public class TrackingProcessServiceTests : IDisposable
    {
        private const string SasKey = "test-key";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "zendatra-tracking-" + Guid.NewGuid());
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        private readonly List<string> _acceptedBodies = new List<string>();
        private HttpStatusCode _status = HttpStatusCode.ServiceUnavailable;
        private int _badTokens;

        public class LocalConfiguration : AbstractConfigurationService
        {
            private readonly string _baseUrl;

            public LocalConfiguration(string baseUrl)
            {
                _baseUrl = baseUrl;
            }

            public override AppBuildConfig BuildConfig => AppBuildConfig.Develop;
            public override string EventHubBaseUrl => _baseUrl;
            public override string SasKey => TrackingProcessServiceTests.SasKey;
        }

        public class EnglishCulture : AbstractNMDeviceCultureInfoService
        {
            public override string DeviceLanguage => "en";
            public override string DeviceCountry => "GB";
        }

        public class MemorySecurePreferences : INMSecureUserPreferencesService
        {
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
            public string GetString(string key) => _values.TryGetValue(key, out var value) ? value : null;
            public void PutString(string key, string value) => _values[key] = value;
            public void Remove(string key) => _values.Remove(key);
        }

        public TrackingProcessServiceTests()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            _baseUrl = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _listener.Close();
            Realm.DefaultFolder = null;
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
                var status = IsValidToken(context.Request.Headers["Authorization"]) ? _status : HttpStatusCode.Unauthorized;
                if (status == HttpStatusCode.Unauthorized)
                {
                    _badTokens++;
                }
                else if (status == HttpStatusCode.Created && context.Request.Url.AbsolutePath == "/events/messages")
                {
                    _acceptedBodies.Add(body);
                }
                context.Response.StatusCode = (int)status;
                context.Response.Close();
            }
        }

        /// <summary>
        /// Checks the token as the event hub does: HMAC-SHA256 over the encoded resource and expiry.
        /// </summary>
        private bool IsValidToken(string authorization)
        {
            const string scheme = "SharedAccessSignature ";
            if (authorization == null || !authorization.StartsWith(scheme))
            {
                return false;
            }
            var parts = authorization.Substring(scheme.Length).Split('&').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            string signature;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SasKey)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(parts["sr"] + "\n" + parts["se"])));
            }
            return WebUtility.UrlDecode(parts["sr"]) == _baseUrl + "events" && WebUtility.UrlDecode(parts["sig"]) == signature
                && parts["skn"] == "send" && long.Parse(parts["se"]) > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        [Fact]
        public async Task FailedSendIsKeptAndSentOnRetry()
        {
            MvxIoCProvider.Initialize();
            Realm.DefaultFolder = _root;
            Mvx.RegisterSingleton<IConfigurationService>(new LocalConfiguration(_baseUrl));
            Mvx.RegisterSingleton<INMSecureUserPreferencesService>(new MemorySecurePreferences());
            Mvx.RegisterType<INMDeviceCultureInfoService, EnglishCulture>();
            Mvx.RegisterSingleton<INMHttpClientPool>(new NMHttpClientPool());
            Mvx.RegisterType<ISasTokenService, SasTokenService>();
            Mvx.RegisterType<IUrlProviderService, UrlProviderService>();
            Mvx.RegisterType<ITrackingBackendService, TrackingBackendService>();
            Mvx.RegisterType<ITrackingDataService, TrackingDataService>();
            var processService = Mvx.IocConstruct<TrackingProcessService>();
            var dataService = Mvx.Resolve<ITrackingDataService>();
            var trackingEvent = new TrackingEvent(Guid.NewGuid(), TrackingEventNames.EVDeleteLevelControl, "{\"Serialnr\":\"SN-1\"}",
                DateTime.UtcNow, Guid.NewGuid(), true);

            await processService.TrackEvent(trackingEvent);

            Assert.Equal(1, await dataService.GetEventCount());
            Assert.Empty(_acceptedBodies);

            _status = HttpStatusCode.Created;
            await processService.ProcessPendingEvents();

            Assert.Equal(0, await dataService.GetEventCount());
            Assert.Equal(0, _badTokens);
            var sent = Newtonsoft.Json.Linq.JObject.Parse(Assert.Single(_acceptedBodies));
            Assert.Equal(trackingEvent.EventId.ToString(), (string)sent["EventId"]);
            Assert.Equal("SN-1", (string)sent["Serialnr"]);
        }
    }
}
