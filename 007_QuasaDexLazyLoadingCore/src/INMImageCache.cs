using System;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaDex.LazyLoading.Core
{
    /// <summary>
    /// Interface for loading and storing images in local cache
    /// </summary>
    /// <typeparam name="TImage">Type of the image (native)</typeparam>
    public interface INMImageCache<TImage> where TImage : class
    {
        /// <summary>
        /// Gets value indicating whether logging is enabled in current instance
        /// </summary>
        bool EnableLogging { get; set; }
        /// <summary>
        /// Gets the instance of the image cache by source URL, cache preffix, size and cancellation token
        /// </summary>
        /// <param name="sourceUrl">Source URL of the image</param>
        /// <param name="cacheKeyPrefix">Optional cache key prefix, only valid for caching</param>
        /// <param name="requiredSize">Size of the image requested. May be NULL, that means any size is OK</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>An instance of NMCachedImage containing cache description, also includes fileName, size and actual image</returns>
        Task<NMCachedImage<TImage>> GetImage(Uri sourceUrl, string cacheKeyPrefix, NMImageSize requiredSize, CancellationToken cancellationToken);
        /// <summary>
        /// Determines if this cache instance can store an image of the specified size into cache
        /// </summary>
        /// <param name="size">Size of the image</param>
        /// <param name="absoluteFilePath">File path to the image</param>
        /// <param name="image">Instance of the native image</param>
        /// <returns>
        /// true if can be cached, false otherwise, for example, if disk cache instance can't cache native image.
        /// </returns>
        bool CanPutImage(NMImageSize size, string absoluteFilePath, TImage image);
        /// <summary>
        /// Puts the image into local cache. Either absoluteFilePath or image should be specified.
        /// </summary>
        /// <param name="sourceUrl">Source URL of the image</param>
        /// <param name="cacheKeyPrefix">Optional cache key prefix, only valid for caching</param>
        /// <param name="size">Size of the image</param>
        /// <param name="absoluteFilePath">File path to the image</param>
        /// <param name="image">Instance of the native image</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task PutImage(Uri sourceUrl, string cacheKeyPrefix, NMImageSize size, string absoluteFilePath, TImage image, CancellationToken cancellationToken);

        /// <summary>
        /// Tries to remove the image from the local cache
        /// </summary>
        /// <param name="sourceUrl">Source URL of the image</param>
        /// <param name="cacheKeyPrefix">Optional cache key prefix, only valid for caching</param>
        /// <param name="size">Size of the image</param>
        /// <returns>true if removal was successful, false otherwise, for example, attempting to remove missing image</returns>
        Task<bool> TryRemoveImage(Uri sourceUrl, string cacheKeyPrefix, NMImageSize size);
    }
}
