/*
 * Runs the caching lazy image loader end to end against a small HTTP server on the loopback
 * interface, using test image, view, loading and scaling types. xUnit creates a new instance per
 * test, so each test gets its own listener on a free port and its own temporary root for the file
 * store; Dispose cleans up both. Register fills the container with the services the loader needs.
 * The tests then check that a download is cached and reused, that a failed download reaches the
 * caller with nothing cached, and that a reused view keeps its newest image.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Plugins.File;
using QuasaDex.Data.Core.Caching;
using QuasaDex.Data.Core.FileSystem;
using QuasaDex.LazyLoading.Core;
using QuasaDex.Misc.Core.Backup;
using QuasaDex.Misc.Core.Logging;
using QuasaDex.Network.Core.BasicAuth;
using QuasaDex.Network.Core.DataTransferMonitor;
using QuasaDex.Network.Core.Http;
using Xunit;

namespace ZendaTra.Tests
{
    /// <summary>
    /// 007's lazy-loading pipeline as the Android plugin joins it, with test image and view types.
    /// </summary>
    [Collection("Mvx")]
    public class LazyLoadingTests : IDisposable
    {
        /// <summary>
        /// The body the server returns for any ".png" path; tests compare loaded images and cached
        /// files with it byte for byte.
        /// </summary>
        private static readonly byte[] Payload = Encoding.ASCII.GetBytes("PNG-bytes-of-a-bottle");

        /// <summary>
        /// A fresh directory under the system temp path for each instance, so cached files from one
        /// test cannot satisfy another.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "zendatra-lazy-" + Guid.NewGuid());
        /// <summary>
        /// Port 0 lets the system pick a free port; Url reads the port actually bound.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Counts the requests the server answered. It is raised with Interlocked because the serve
        /// loop runs on another thread, and a count of 1 proves a second load came from the cache.
        /// </summary>
        private int _requests;

        public class TestImage
        {
            public byte[] Bytes;
        }

        public class TestImageView
        {
            /// <summary>
            /// The size the loader asks for, and the size tests pass when they look up the cached
            /// file.
            /// </summary>
            public NMImageSize Size = new NMImageSize { Width = 100, Height = 50 };
            public TestImage Image;
        }

        public class NoBackupService : INMBackupService
        {
            public void SetSkipBackupAttribute(string filename, bool skipBackup)
            {
            }
        }

        /// <summary>
        /// Copies the downloaded file unchanged, so the cached file holds exactly the payload at
        /// any requested size.
        /// </summary>
        public class CopyingScalingService : INMImageScalingService
        {
            public Task ScaleImage(string inAbsoluteFilePath, string outAbsoluteFilePath, NMImageSize outSize, CancellationToken cancellationToken)
            {
                File.Copy(inAbsoluteFilePath, outAbsoluteFilePath, true);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Reads the file's bytes into a TestImage, so a loaded image can be compared with the
        /// payload.
        /// </summary>
        public class TestImageLoadingService : NMLoadRequestCollapsingImageLoadingService<TestImage>
        {
            protected override Task<TestImage> DoLoadImage(string filePath, NMImageSize size, CancellationToken cancellationToken)
            {
                return Task.FromResult(new TestImage { Bytes = File.ReadAllBytes(filePath) });
            }
        }

        public class TestLazyLoadingService : AbstractCachingNMLazyLoadingService<TestImage, TestImageView>
        {
            /// <summary>
            /// Resolved when the service is constructed, so the cache must be registered before any
            /// TestLazyLoadingService is created.
            /// </summary>
            private readonly INMImageCache<TestImage> _cache = Mvx.Resolve<INMImageCache<TestImage>>();

            protected override INMImageCache<TestImage> Cache => _cache;
            /// <summary>
            /// The view hooks have nothing to prepare; only the assignment of the image matters to
            /// these tests.
            /// </summary>
            protected override void PrepareImageViewForLoadRequest(TestImageView imageView, int loadRequestIdentifier) { }
            protected override void PrepareImageViewForLoadRequestCancellation(TestImageView imageView) { }
            protected override NMImageSize GetSizeOfImageView(TestImageView imageView) => imageView.Size;
            protected override void AssignImageToImageView(TestImage image, TestImageView imageView, int loadRequestIdentifier = 0) => imageView.Image = image;
        }

        public LazyLoadingTests()
        {
            // The listener is started before the loop so that ServeAsync can accept from the first
            // request; Task.Run keeps the loop off the test thread.
            _listener.Start();
            Task.Run(() => ServeAsync());
        }

        public void Dispose()
        {
            // Stopping the listener makes the pending accept throw, which ends the serve loop. If
            // a test never wrote to the root, Directory.Delete throws DirectoryNotFoundException,
            // an IOException, and that is ignored.
            _listener.Stop();
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        /// <summary>Answers every request with the payload for ".png" paths and 404 otherwise.</summary>
        private async Task ServeAsync()
        {
            // Handles one request per connection and then closes it; the "Connection: close"
            // header tells the client not to reuse it.
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var requestLine = await reader.ReadLineAsync();
                    // Skips the headers up to the blank line; a null at the end of the stream also
                    // ends this loop.
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                    Interlocked.Increment(ref _requests);
                    // The path is the second token of the request line. "GET /img/bottle.png
                    // HTTP/1.1" gives "/img/bottle.png" and a 200, while "/img/missing.gif" gets a
                    // 404 with an empty body.
                    var found = requestLine.Split(' ')[1].EndsWith(".png");
                    var body = found ? Payload : new byte[0];
                    var head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    await stream.WriteAsync(head, 0, head.Length);
                    await stream.WriteAsync(body, 0, body.Length);
                }
            }
        }

        private Uri Url(string path) => new Uri("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + path);

        /// <summary>Registers the services the way the Misc, Data, Network and LazyLoading plugins do.</summary>
        private INMLazyLoadingService<TestImage, TestImageView> Register()
        {
            // Resetting the container gives each test fresh singletons. Lazily registered ones are
            // built on first resolve, after all the registrations below are in place.
            MvxIoCProvider.Initialize();
            // The file store is rooted in this test's temporary directory, which the cache path
            // check in the first test relies on.
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore(_root));
            Mvx.LazyConstructAndRegisterSingleton<IQuasaDexLoggingService, QuasaDexLoggingService>();
            Mvx.LazyConstructAndRegisterSingleton<INMBackupService, NoBackupService>();
            Mvx.LazyConstructAndRegisterSingleton<INMHttpClientPool, NMHttpClientPool>();
            Mvx.LazyConstructAndRegisterSingleton<INMDataTransferMonitorService, NMDataTransferMonitorService>();
            Mvx.LazyConstructAndRegisterSingleton<INMBasicAuthService, NMBasicAuthService>();
            Mvx.LazyConstructAndRegisterSingleton<INMFileCacheService, NMFileCacheService>();
            Mvx.LazyConstructAndRegisterSingleton<INMFileSystemService, NMFileSystemService>();
            Mvx.LazyConstructAndRegisterSingleton<INMImageDownloadingService, NMImageDownloadingService>();
            Mvx.LazyConstructAndRegisterSingleton<INMImageLoadingService<TestImage>, TestImageLoadingService>();
            Mvx.LazyConstructAndRegisterSingleton<INMImageScalingService, CopyingScalingService>();
            Mvx.LazyConstructAndRegisterSingleton<INMImageCache<TestImage>, NMScalingDiskImageCache<TestImage>>();
            Mvx.LazyConstructAndRegisterSingleton<INMLazyLoadingService<TestImage, TestImageView>, TestLazyLoadingService>();
            return Mvx.Resolve<INMLazyLoadingService<TestImage, TestImageView>>();
        }

        [Fact]
        public async Task LoadImageAsync_DownloadsDecodesCachesAndAssigns_SecondViewServedFromCache()
        {
            var lazy = Register();
            var url = Url("/img/bottle.png");
            var first = new TestImageView();
            var second = new TestImageView();

            await lazy.LoadImageAsync(url, first);
            await lazy.LoadImageAsync(url, second);

            Assert.Equal(Payload, first.Image.Bytes);
            Assert.Equal(Payload, second.Image.Bytes);
            // One request for two loads of the same URL shows the second view was filled from the
            // cache.
            Assert.Equal(1, _requests);
            var cachedPath = ((NMScalingDiskImageCache<TestImage>)Mvx.Resolve<INMImageCache<TestImage>>()).GetCachedImageFilePathForUrl(url, null, first.Size);
            // The cached file sits under the store's "temp" folder and, since scaling only copies,
            // holds the payload unchanged.
            Assert.StartsWith(Path.Combine(_root, "temp"), cachedPath);
            Assert.Equal(Payload, File.ReadAllBytes(cachedPath));
        }

        [Fact]
        public async Task LoadImageAsync_FailedDownload_ReachesCallerAndCachesNothing()
        {
            var lazy = Register();
            var url = Url("/img/missing.gif");
            var view = new TestImageView();

            // The 404 surfaces as an HttpRequestException from the load call itself.
            await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() => lazy.LoadImageAsync(url, view));

            Assert.Null(view.Image);
            // A null cache path shows nothing was kept for the failed URL.
            Assert.Null(((NMScalingDiskImageCache<TestImage>)Mvx.Resolve<INMImageCache<TestImage>>()).GetCachedImageFilePathForUrl(url, null, view.Size));
        }

        /// <summary>The load that carries a backup key waits until the test lets it fail.</summary>
        public class HeldBackupKeyLoadService : TestLazyLoadingService
        {
            /// <summary>
            /// The test completes this to decide when and how the held load ends.
            /// </summary>
            public readonly TaskCompletionSource<TestImage> HeldLoad = new TaskCompletionSource<TestImage>();

            protected override Task<TestImage> LoadAndResizePlatformImageAsync(Uri url, NMImageSize size, bool allowCachedResult, string cacheKeyPrefix, string backupKey, CancellationToken cancellationToken)
            {
                // Only a load started with a backup key is held; any other load goes through the
                // normal download.
                return backupKey != null ? HeldLoad.Task : base.LoadAndResizePlatformImageAsync(url, size, allowCachedResult, cacheKeyPrefix, backupKey, cancellationToken);
            }
        }

        [Fact]
        public async Task LoadImageAsync_ViewReusedForAnotherUrl_FailureOfTheEarlierLoadKeepsTheNewerImage()
        {
            // The container must be filled so the base class can resolve its cache, but this
            // service is built directly so that its override is the one used.
            Register();
            var lazy = new HeldBackupKeyLoadService();
            var view = new TestImageView();
            TestImage newer = null;

            // Not awaited: this load waits on HeldLoad while the newer load takes over the same
            // view.
            var earlier = lazy.LoadImageAsync(Url("/img/earlier.png"), view, backupKey: "bk");
            await lazy.LoadImageAsync(Url("/img/newer.png"), view, onImageSet: image => newer = image);
            lazy.HeldLoad.SetException(new System.Net.Http.HttpRequestException("connection lost"));
            // The test expects this await not to throw, unlike the failed download above, and
            // expects the view to keep the newer image.
            await earlier;

            Assert.NotNull(newer);
            Assert.Same(newer, view.Image);
        }
    }
}
