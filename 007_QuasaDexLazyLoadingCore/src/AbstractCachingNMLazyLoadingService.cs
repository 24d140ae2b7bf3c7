/*
 * Serves a platform image for a URL and size. It uses the subclass's cache when allowed, and
 * otherwise downloads, decodes and caches the image on a thread-pool task. The downloading and
 * decoding services are resolved from the MvvmCross container in the constructor, so both must be
 * registered before a subclass is created. When a backup key is given, the downloaded file is
 * duplicated, and the copy is decoded and cached a second time under that key.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Logging;

namespace QuasaDex.LazyLoading.Core
{
    public abstract class AbstractCachingNMLazyLoadingService<TImage, TImageView> : AbstractNMLazyLoadingService<TImage, TImageView>
        where TImage : class
        where TImageView : class
    {
        private const string LogTag = "AbstractCachingLazyLoadingService";

        private readonly INMImageDownloadingService _imageDownloadingService;
        private readonly INMImageLoadingService<TImage> _imageLoadingService;

        /// <summary>
        /// Supplied by each subclass and read on every call, both for the lookup and for the stores
        /// below.
        /// </summary>
        protected abstract INMImageCache<TImage> Cache { get; }

        protected AbstractCachingNMLazyLoadingService()
        {
            _imageDownloadingService = MvvmCross.Platform.Mvx.Resolve<INMImageDownloadingService>();
            _imageLoadingService = MvvmCross.Platform.Mvx.Resolve<INMImageLoadingService<TImage>>();
        }

        #region Loading

        protected override Task<TImage> LoadAndResizePlatformImageAsync(Uri url, NMImageSize size, bool allowCachedResult, string cacheKeyPrefix, string backupKey, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                NMCachedImage<TImage> cachedImage;

                // The cache reports a miss as null, which is the default for this class type. When
                // allowCachedResult is false the lookup is skipped and the image is always fetched
                // from the network.
                if (allowCachedResult && (cachedImage = await Cache.GetImage(url, cacheKeyPrefix, size, cancellationToken).ConfigureAwait(false)) != default(NMCachedImage<TImage>))
                {
                    NMLog.Log(LogTag, "returning cached image {0} at size {1} from {2}", url, size, cachedImage.AbsoluteCacheFilePath);
                    return cachedImage.Image;
                }

                NMLog.Log(LogTag, "downloading image {0} at size {1}", url, size);
                string absoluteImagePath = await _imageDownloadingService.GetUrlContentsAsync(url, cancellationToken).ConfigureAwait(false);
                string newAbsoluteImagePath = null;

                // Save the original image first, then transform
                if (!String.IsNullOrEmpty(backupKey))
                {
                    // The copy gives the backupKey entry its own file, separate from the path
                    // handed to the cache under cacheKeyPrefix. A failed copy returns null, which
                    // skips the backup step below.
                    newAbsoluteImagePath = _imageDownloadingService.DuplicateImage(url, absoluteImagePath);
                }

                NMLog.Log(LogTag, "loading downloded image {0} from {1} at size {2}", url, absoluteImagePath, size);
                TImage result = await _imageLoadingService.LoadImage(absoluteImagePath, size, cancellationToken).ConfigureAwait(false);

                NMLog.Log(LogTag, "caching downloaded image {0} from {1} at size {2}", url, absoluteImagePath, size);
                await Cache.PutImage(url, cacheKeyPrefix, size, absoluteImagePath, result, cancellationToken).ConfigureAwait(false);

                if (!String.IsNullOrEmpty(backupKey) && !String.IsNullOrEmpty(newAbsoluteImagePath))
                {
                    NMLog.Log(LogTag, "loading downloded image {0} from {1} at size {2}", url, newAbsoluteImagePath, size);
                    // The image decoded from the copy replaces result. With a backup key, the
                    // caller therefore receives this instance rather than the one cached under
                    // cacheKeyPrefix.
                    result = await _imageLoadingService.LoadImage(newAbsoluteImagePath, size, cancellationToken).ConfigureAwait(false);

                    NMLog.Log(LogTag, "caching under backupKey image {0} from {1} at size {2}", url, newAbsoluteImagePath, size);
                    await Cache.PutImage(url, backupKey, size, newAbsoluteImagePath, result, cancellationToken).ConfigureAwait(false);
                }

                NMLog.Log(LogTag, "returning downloaded image {0} at size {1}", url, size);
                return result;
            });
        }

        #endregion
    }
}
