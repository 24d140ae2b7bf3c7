/*
 * Implements the image cache on disk. A cache key is mapped to a file path through the file cache
 * service, and that file is decoded on lookup. With SaveScaledImages on, which is the default,
 * each stored image is first scaled into its own temp file and keyed per size. With it off, the
 * caller's file path is registered unchanged and one entry serves every size. Writes for the same
 * key go through a task collapser, and all dependencies are resolved from the MvvmCross container
 * in the constructor.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;
using QuasaDex.Data.Core.Caching;
using QuasaDex.Data.Core.FileSystem;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Backup;
using QuasaDex.Misc.Core.Logging;

namespace QuasaDex.LazyLoading.Core
{
    public class NMScalingDiskImageCache<TImage> : INMImageCache<TImage>
        where TImage : class
    {
        private const string TempDirectory = "temp";

        private readonly IMvxFileStore _fileStore;
        private readonly INMBackupService _backupService;
        private readonly INMFileCacheService _fileCacheService;
        private readonly INMFileSystemService _fileSystemService;
        private readonly INMImageLoadingService<TImage> _imageLoadingService;
        private readonly INMImageScalingService _imageScalingService;
        private readonly NMTaskCollapser _putImageTaskCollapser = new NMTaskCollapser("NMScalingDiskImageCache");

        public NMScalingDiskImageCache()
        {
            _fileStore = Mvx.Resolve<IMvxFileStore>();
            _backupService = Mvx.Resolve<INMBackupService>();
            _fileCacheService = Mvx.Resolve<INMFileCacheService>();
            _fileSystemService = Mvx.Resolve<INMFileSystemService>();
            _imageLoadingService = Mvx.Resolve<INMImageLoadingService<TImage>>();
            _imageScalingService = Mvx.Resolve<INMImageScalingService>();

            SaveScaledImages = true;
        }

        public bool SaveScaledImages { get; set; }

        private string LogTag
        {
            get
            {
                // Names the runtime type and the mode, for example [NMScalingDiskImageCache`1,
                // scaled].
                return String.Format("[{0}, {1}]", GetType().Name, SaveScaledImages ? "scaled" : "original");
            }
        }

        #region INMImageCache

        public bool EnableLogging { get; set; }

        public async Task<NMCachedImage<TImage>> GetImage(Uri sourceUrl, string cacheKeyPrefix, NMImageSize requiredSize, CancellationToken cancellationToken)
        {
            var cacheKey = GetCacheKey(sourceUrl, cacheKeyPrefix, requiredSize);
            string fileCachePath = null;
            // A hit depends only on the key being registered. The stored path is passed through
            // NativePath and the file is decoded at the requested size.
            if (_fileCacheService.TryGetObject(cacheKey, out fileCachePath))
            {
                string absolutePath = _fileStore.NativePath(fileCachePath);
                var image = await _imageLoadingService.LoadImage(absolutePath, requiredSize, cancellationToken).ConfigureAwait(false);
                var modificationDate = _fileSystemService.GetLastWriteTime(absolutePath);
                // Checked after loading, so a cancellation that arrives during decoding still ends
                // in an exception instead of a hit.
                cancellationToken.ThrowIfCancellationRequested();

                if (EnableLogging)
                {
                    NMLog.Log("{0}", "cache hit for {1} at {2} resolution", LogTag, sourceUrl, requiredSize);
                }

                return new NMCachedImage<TImage>
                {
                    Image = image,
                    AbsoluteCacheFilePath = absolutePath,
                    LastFileModificationDate = modificationDate
                };
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (EnableLogging)
            {
                NMLog.Log("{0}", "cache **miss** for {1} at {2} resolution", LogTag, sourceUrl, requiredSize);
            }

            return null;
        }

        public bool CanPutImage(NMImageSize size, string absoluteFilePath, TImage image)
        {
            // Requires a source file, and a valid size only when scaling; these match the cases in
            // which DoPutImage stores anything.
            return (absoluteFilePath != null) && (!SaveScaledImages || size.IsValid);
        }

        public Task PutImage(Uri sourceUrl, string cacheKeyPrefix, NMImageSize size, string absoluteFilePath, TImage image, CancellationToken cancellationToken)
        {
            var cacheKey = GetCacheKey(sourceUrl, cacheKeyPrefix, size);
            // The caller's token goes only to RunCollapsed; DoPutImage itself runs with its
            // default token.
            return _putImageTaskCollapser.RunCollapsed(
                cacheKey,
                () => DoPutImage(
                    cacheKey,
                    sourceUrl,
                    size,
                    absoluteFilePath,
                    image), cancellationToken);
        }

        public Task<bool> TryRemoveImage(Uri sourceUrl, string cacheKeyPrefix, NMImageSize size)
        {
            var cacheKey = GetCacheKey(sourceUrl, cacheKeyPrefix, size);
            // Only the key mapping is removed, through the file cache service. The call completes
            // synchronously, and its result is wrapped in a finished task.
            bool result = _fileCacheService.TryRemoveObject(cacheKey);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Does the same lookup as GetImage without decoding: it returns the native path, or null
        /// when the key is not registered.
        /// </summary>
        public string GetCachedImageFilePathForUrl(Uri imageUrl, string cacheKeyPrefix, NMImageSize size)
        {
            var key = GetCacheKey(imageUrl, cacheKeyPrefix, size);
            string filePath = null;
            if (_fileCacheService.TryGetObject(key, out filePath))
            {
                return _fileStore.NativePath(filePath);
            }

            return null;
        }

        #endregion

        private async Task DoPutImage(string cacheKey, Uri sourceUrl, NMImageSize size, string absoluteFilePath, TImage image, CancellationToken cancellationToken = default(CancellationToken))
        {
            // There are three cases. Scaling on with a valid size writes a new scaled file;
            // scaling off registers the caller's file; scaling on with an invalid size stores
            // nothing.
            if (SaveScaledImages && size.IsValid)
            {
                var absoluteTempFilePath = GetAbsoluteTempFilePathForUrl(sourceUrl);
                _backupService.SetSkipBackupAttribute(Path.GetDirectoryName(absoluteTempFilePath), true);
                await _imageScalingService.ScaleImage(absoluteFilePath, absoluteTempFilePath, size, cancellationToken).ConfigureAwait(false);

                // The registered path is the new temp file, so the entry no longer depends on the
                // caller's source file.
                _fileCacheService.PutObject(cacheKey, absoluteTempFilePath);
            }
            else if (!SaveScaledImages)
            {
                // The caller's own file is registered without a copy, so the entry points at
                // wherever that file lives.
                _fileCacheService.PutObject(cacheKey, absoluteFilePath);
            }
        }

        private string GetCacheKey(Uri url, string cacheKeyPrefix, NMImageSize imageSize)
        {
            // With a null prefix, scaling on and size 200x100, the key is the URL's absolute URI
            // followed by _200-100. With scaling off, the key is the absolute URI alone.
            return GetCacheKeyPrefix(url, cacheKeyPrefix) + GetCacheKeyPostfix(SaveScaledImages, imageSize);
        }

        private static string GetCacheKeyPrefix(Uri url, string cacheKeyPrefix)
        {
            if (cacheKeyPrefix == null)
            {
                return url.AbsoluteUri;
            }
            // A non-null prefix replaces the URL entirely, so different URLs given the same prefix
            // share one entry.
            return cacheKeyPrefix;
        }

        private static string GetCacheKeyPostfix(bool saveScaledImages, NMImageSize imageSize)
        {
            if (!saveScaledImages)
            {
                return "";
            }

            return $"_{imageSize.Width}-{imageSize.Height}";
        }

        private string GetAbsoluteTempFilePathForUrl(Uri url)
        {
            // Each call makes a new GUID-named path under temp that keeps the URL's extension, and
            // ensures the folder exists.
            string filePath = $"{TempDirectory}/{Guid.NewGuid()}{Path.GetExtension(url.AbsoluteUri)}";
            _fileStore.EnsureFolderExists(Path.GetDirectoryName(filePath));
            return _fileStore.NativePath(filePath);
        }
    }
}
