/*
 * Declares a lookup of a URL's cached image file path, with an optional key prefix.
 */
using System;

namespace QuasaDex.LazyLoading.Core
{
    public interface INMDiskCachingLazyLoadingService
    {
        string GetCachedImageFilePathForUrl(Uri imageUrl, string cacheKeyPrefix = null);
    }
}
