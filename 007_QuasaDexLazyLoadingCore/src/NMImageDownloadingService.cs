/*
 * Downloads a URL's contents into a new temp file in the app file store and returns that file's
 * absolute native path; it can also copy a downloaded file to another temp file. Requests use a
 * pooled HttpClient and get inline basic auth added before sending. Each download is bracketed by
 * start and stop calls on the data-transfer monitor. Public downloads are routed through a task
 * collapser keyed by the absolute URI. Temp folders are marked to be skipped by backup before
 * files are written into them.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Backup;
using QuasaDex.Misc.Core.Logging;
using QuasaDex.Network.Core.BasicAuth;
using QuasaDex.Network.Core.DataTransferMonitor;
using QuasaDex.Network.Core.Http;

namespace QuasaDex.LazyLoading.Core
{
    public class NMImageDownloadingService : INMImageDownloadingService
    {
        private const string LogTag = "NMImageDownloadingService";

        private const string HttpClientIdentifier = "NMImageDownloadingService";
        private const string TempDirectory = "temp";

        private readonly IMvxFileStore _fileStore;
        private readonly INMBackupService _backupService;
        private readonly INMDataTransferMonitorService _dataTransferMonitorService;
        private readonly INMHttpClientPool _httpClientPool;
        private readonly INMBasicAuthService _basicAuthService;

        /// <summary>
        /// Filled on first use by the HttpClient getter and kept for the life of this instance.
        /// </summary>
        private HttpClient _httpClient;
        private readonly NMTaskCollapser<string> _taskCollapser = new NMTaskCollapser<string>("NMDownloadCollapser");

        public NMImageDownloadingService(
            IMvxFileStore fileStore,
            INMBackupService backupService,
            INMDataTransferMonitorService dataTransferMonitorService,
            INMHttpClientPool httpClientPool,
            INMBasicAuthService basicAuthService)
        {
            _fileStore = fileStore;
            _backupService = backupService;
            _dataTransferMonitorService = dataTransferMonitorService;
            _httpClientPool = httpClientPool;
            _basicAuthService = basicAuthService;
        }

        /// <summary>
        /// The pool is asked once, by identifier, and the same client is reused for every later
        /// request. Subclasses may override this to supply their own client.
        /// </summary>
        protected virtual HttpClient HttpClient
        {
            get
            {
                if (_httpClient == null)
                {
                    _httpClient = _httpClientPool.GetOrCreateHttpClient(HttpClientIdentifier);
                }

                return _httpClient;
            }
        }

        /// <summary>
        /// Override hook that runs on every request message just before it is sent.
        /// </summary>
        protected virtual void PrepareHttpRequestMessage(HttpRequestMessage httpRequestMessage)
        {
            _basicAuthService.PrepareHttpRequestMessageWithInlineBasicAuth(httpRequestMessage);
        }

        #region INMImageDownloadingService implementation

        public Task<string> GetUrlContentsAsync(Uri url, CancellationToken cancellationToken)
        {
            // The collapser key is the absolute URI. The lambda starts the download without the
            // caller's token, which only RunCollapsed receives.
            return _taskCollapser.RunCollapsed(
                url.AbsoluteUri,
                () => DoGetUrlContentsAsync(url),
                cancellationToken);
        }

        public string DuplicateImage(Uri url, string filePath)
        {
            string tempPath = GetTempPathForUrl(url);
            string absoluteTempPath = _fileStore.NativePath(tempPath);

            _fileStore.EnsureFolderExists(Path.GetDirectoryName(tempPath));
            _backupService.SetSkipBackupAttribute(Path.GetDirectoryName(absoluteTempPath), true);

            // The copy may overwrite an existing file; if it fails, null is returned instead of a
            // path.
            if (_fileStore.TryCopy(filePath, absoluteTempPath, true))
            {
                return absoluteTempPath;
            }

            return null;
        }

        #endregion

        private async Task<string> DoGetUrlContentsAsync(Uri url, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Every download gets a new GUID-named path, so repeated downloads of one URL never
            // share a file.
            string tempFilePath = GetTempPathForUrl(url);
            string absoluteTempFilePath = _fileStore.NativePath(tempFilePath);

            try
            {
                _dataTransferMonitorService.StartDataTransfer();

                var message = new HttpRequestMessage(HttpMethod.Get, url);
                PrepareHttpRequestMessage(message);

                NMLog.Log(LogTag, "Starting image download from url: {0}", url);
                using (var response = await HttpClient.SendAsync(message, cancellationToken).ConfigureAwait(false))
                {
                    NMLog.Log(LogTag, "Response received with status code: {0}", response.StatusCode);

                    // A non-success status throws here, before any file is written; the catch
                    // below logs it and rethrows.
                    response.EnsureSuccessStatusCode();

                    using (var httpStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        _fileStore.EnsureFolderExists(Path.GetDirectoryName(tempFilePath));
                        _backupService.SetSkipBackupAttribute(Path.GetDirectoryName(absoluteTempFilePath), true);

                        NMLog.Log(LogTag, "Writing image data to disk location: {0}", tempFilePath);
                        // WriteFile takes the store-relative path, while the method returns the
                        // absolute native path computed above.
                        _fileStore.WriteFile(tempFilePath, stream => httpStream.CopyTo(stream));
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellations are rethrown without an error log; every other failure is logged
                // first.
                if (!(e is OperationCanceledException))
                {
                    Mvx.Error("Unexpected Exception while lazily loading image from url: {0}, {1}, {2}, {3}", url, e, e.Message, e.StackTrace);
                }

                throw e;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so every StartDataTransfer call
                // is matched.
                _dataTransferMonitorService.StopDataTransfer();
            }

            return absoluteTempFilePath;
        }

        private string GetTempPathForUrl(Uri url)
        {
            // A URL whose absolute URI ends in cat.jpg gives temp/<new GUID>.jpg; with no
            // extension the name is the GUID alone.
            string filePath = $"{TempDirectory}/{Guid.NewGuid()}{Path.GetExtension(url.AbsoluteUri)}";
            return filePath;
        }
    }
}
