/*
 * Checks a remote JSON feed for a newer bottle database and, if the feed lists one, downloads and
 * installs it. TryUpdateDatabaseIfUpdateAvailable drives the flow: it fetches the feed with
 * RequestJsonString, compares the first entry's version with the installed one in
 * IsUpdateAvailable, and calls UpdateDatabase only when the remote version is strictly higher. Any
 * exception raised after the URL lookup is reported and turned into a DatabaseUpdateResult value,
 * so callers get a result instead of an exception. Both HTTP requests use a client taken from the
 * shared pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using QuasaDex.Network.Core.Http;
using Newtonsoft.Json;

namespace ZendaTra.Core
{
    public class DatabaseUpdateService : IDatabaseUpdateService
    {
        private readonly INMHttpClientPool _httpClientPool;

        private readonly IUrlProviderService _urlProviderService;

        private readonly IBottlesInfoDataService _bottlesInfoDataService;

        private readonly IMvxFileStore _fileStore;

        private readonly IExceptionReportingService _exceptionReportingService;

        private readonly ITrackingService _trackingService;

        public DatabaseUpdateService(INMHttpClientPool httpClientPool,
                                     IUrlProviderService urlProviderService,
                                     IBottlesInfoDataService bottlesInfoDataService,
                                     IMvxFileStore fileStore,
                                     IExceptionReportingService exceptionReportingService,
                                     ITrackingService trackingService)
        {
            _httpClientPool = httpClientPool;
            _urlProviderService = urlProviderService;
            _bottlesInfoDataService = bottlesInfoDataService;
            _fileStore = fileStore;
            _exceptionReportingService = exceptionReportingService;
            _trackingService = trackingService;
        }

        public async Task<DatabaseUpdateResult> TryUpdateDatabaseIfUpdateAvailable()
        {
            string databaseUpdateInfoJsonUrl = _urlProviderService.GetDatabaseUpdateInfoUrl();
            Mvx.TaggedTrace("DATABASE", "Checking availability of update via URL: {0}", databaseUpdateInfoJsonUrl);

            try
            {
                string databaseUpdateInfoJsonString = await RequestJsonString(databaseUpdateInfoJsonUrl);
                // Only the first element of the feed's JSON array is used; an empty array throws
                // ArgumentOutOfRangeException, which the generic catch turns into UnkownError.
                DatabaseUpdateInfo databaseUpdateInfo = JsonConvert.DeserializeObject<IList<DatabaseUpdateInfo>>(databaseUpdateInfoJsonString)[0];

                // Example: feed version 12 against installed "11" downloads; 11 against "11" logs
                // up to date and returns AlreadyUpToDate.
                if (IsUpdateAvailable(databaseUpdateInfo))
                {
                    Mvx.TaggedTrace("DATABASE",
                                    "Update is available ({0} > {1}). Downloading DB ..",
                                    databaseUpdateInfo.AvailableDatabaseVersion,
                                    _bottlesInfoDataService.GetDBVersion());

                    // The download goes to a temporary file that replaces database.db only once
                    // it is complete, so a failure partway leaves the installed database as it was.
                    await UpdateDatabase(databaseUpdateInfo.DatabaseDownloadUrl);

                    Mvx.TaggedTrace("DATABASE", "Update has been downloaded successfully");

                    // Reports whatever GetDBVersion returns after the file replacement.
                    _trackingService.TrackMobileDeviceBottleDatabaseVersion(_bottlesInfoDataService.GetDBVersion());
                    return DatabaseUpdateResult.UpdateInstalled;
                }

                Mvx.TaggedTrace("DATABASE",
                                "Database is up to date ({0} <= {1})",
                                databaseUpdateInfo.AvailableDatabaseVersion,
                                _bottlesInfoDataService.GetDBVersion());
                return DatabaseUpdateResult.AlreadyUpToDate;
            }
            catch (Exception httpOrIoEx) when (httpOrIoEx is HttpRequestException || httpOrIoEx is IOException)
            {
                Mvx.TaggedTrace("DATABASE", "HTTP or IO exceptioin");
                _exceptionReportingService.ReportException(httpOrIoEx);
                return DatabaseUpdateResult.UpdateFailed;
            }
            catch (Exception taskCancelledEx) when (taskCancelledEx is TaskCanceledException)
            {
                Mvx.TaggedTrace("DATABASE", "TaskCancelledException");
                _exceptionReportingService.ReportException(taskCancelledEx);
                return DatabaseUpdateResult.TaskCancelled;
            }
            catch (Exception genericException)
            {
                Mvx.TaggedTrace("DATABASE", "Unexpected exception");
                // This report, unlike the others, also names the method and class; parse failures
                // of the installed version and a JSON null feed end up here.
                _exceptionReportingService.ReportException(genericException, false, "TryUpdateDatabaseIfUpdateAvailable", "DatabaseUpdateService");
                return DatabaseUpdateResult.UnkownError;
            }
        }

        // we need to do the string based code instead of using a JsonRequest to be able to catch the exceptions which can be raised
        // in the process
        private async Task<string> RequestJsonString(string jsonUrl)
        {
            // The pooled client is not disposed here; the using blocks dispose only the request
            // and the response.
            HttpClient httpClient = _httpClientPool.GetOrCreateHttpClient();

            using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, jsonUrl))
            {
                using (HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage))
                {
                    // Throws HttpRequestException for any non-2xx status before the body is read.
                    httpResponseMessage.EnsureSuccessStatusCode();
                    using (Stream jsonStream = await httpResponseMessage.Content.ReadAsStreamAsync())
                    {
                        using (StreamReader streamReader = new StreamReader(jsonStream))
                        {
                            return await streamReader.ReadToEndAsync();
                        }
                    }
                }
            }
        }

        private bool IsUpdateAvailable(DatabaseUpdateInfo dbUpdateInfo)
        {
            // int.Parse throws on a null or non-numeric installed version, which the caller
            // reports as UnkownError.
            int currentInstalledVersion = int.Parse(_bottlesInfoDataService.GetDBVersion());
            return dbUpdateInfo.AvailableDatabaseVersion > currentInstalledVersion;
        }

        private async Task UpdateDatabase(string databaseDownloadUrl)
        {
            HttpClient httpClient = _httpClientPool.GetOrCreateHttpClient();
            using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, databaseDownloadUrl))
            {
                using (HttpResponseMessage httpResponseMessage = await httpClient.SendAsync(httpRequestMessage))
                {
                    httpResponseMessage.EnsureSuccessStatusCode();
                    using (Stream httpStream = await httpResponseMessage.Content.ReadAsStreamAsync())
                    {
                        // Leaving this using block closes the write stream before TryMove runs, so
                        // the whole file is written out before it replaces database.db.
                        using (Stream fileStream = _fileStore.OpenWrite("database.db.download"))
                        {
                            // Synchronous copy of the whole response body into the temporary file.
                            httpStream.CopyTo(fileStream);
                        }
                        // The third argument allows overwriting an existing database.db; a false
                        // result becomes an IOException, which the caller maps to UpdateFailed.
                        if (!_fileStore.TryMove("database.db.download", "database.db", true))
                        {
                            throw new IOException("The downloaded database could not replace database.db");
                        }
                    }
                }
            }
        }
    }
}
