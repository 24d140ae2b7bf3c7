/*
 * Puts a primary and a backup image cache behind one cache interface. Lookups try the primary
 * first and, on a miss, copy a backup hit into the primary. Writes, removals and the logging
 * switch go to both caches. Both properties must be set before any member is used, because every
 * member dereferences them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaDex.LazyLoading.Core
{
    public class NMCompositeImageCache<TImage> : INMImageCache<TImage>
        where TImage : class
    {
        public INMImageCache<TImage> ImageCache { get; set; }

        public INMImageCache<TImage> BackupImageCache { get; set; }

        #region INMImageCache implementation

        public bool EnableLogging
        {
            get
            {
                // Reports only the primary's setting; the setter below keeps both caches in step.
                return ImageCache.EnableLogging;
            }
            set
            {
                ImageCache.EnableLogging = value;
                BackupImageCache.EnableLogging = value;
            }
        }

        public async Task<NMCachedImage<TImage>> GetImage(Uri sourceUrl, string cacheKeyPrefix, NMImageSize requiredSize, CancellationToken cancellationToken)
        {
            // Try to retrieve from normal cache first
            var image = await ImageCache.GetImage(sourceUrl, cacheKeyPrefix, requiredSize, cancellationToken).ConfigureAwait(false);
            if (image == null)
            {
                // Try to retrieve from the backup cache
                image = await BackupImageCache.GetImage(sourceUrl, cacheKeyPrefix, requiredSize, cancellationToken).ConfigureAwait(false);
                
                // Put in normal cache and try again if we found something in the backup cache
                if (image != null && ImageCache.CanPutImage(requiredSize, image.AbsoluteCacheFilePath, image.Image))
                {
                    // This copy is skipped when the primary refuses the entry, and the backup
                    // result is then returned as it is.
                    await ImageCache.PutImage(sourceUrl, cacheKeyPrefix, requiredSize, image.AbsoluteCacheFilePath, image.Image, cancellationToken).ConfigureAwait(false);
                    // Reading back from the primary makes the returned image and path the
                    // primary's own. Whatever this lookup returns, null included, becomes the
                    // result.
                    image = await ImageCache.GetImage(sourceUrl, cacheKeyPrefix, requiredSize, cancellationToken).ConfigureAwait(false);
                }
            }

            return image;
        }

        public bool CanPutImage(NMImageSize size, string absoluteFilePath, TImage image)
        {
            // True only when both caches accept the entry.
            return ImageCache.CanPutImage(size, absoluteFilePath, image) && BackupImageCache.CanPutImage(size, absoluteFilePath, image);
        }

        public async Task PutImage(Uri sourceUrl, string cacheKeyPrefix, NMImageSize size, string absoluteFilePath, TImage image, CancellationToken cancellationToken)
        {
            // The writes run in sequence, so if the primary write throws, the backup is never
            // written.
            await ImageCache.PutImage(sourceUrl, cacheKeyPrefix, size, absoluteFilePath, image, cancellationToken).ConfigureAwait(false);
            await BackupImageCache.PutImage(sourceUrl, cacheKeyPrefix, size, absoluteFilePath, image, cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> TryRemoveImage(Uri sourceUrl, string cacheKeyPrefix, NMImageSize size)
        {
            bool imageCacheResult = await ImageCache.TryRemoveImage(sourceUrl, cacheKeyPrefix, size);
            // Both removals run whatever the first one returned, and the method reports true only
            // when both succeeded.
            bool backupImageCacheResult = await BackupImageCache.TryRemoveImage(sourceUrl, cacheKeyPrefix, size);

            return imageCacheResult && backupImageCacheResult;
        }

        #endregion
    }
}
