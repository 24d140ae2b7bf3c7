/*
 * Pairs a decoded image with its cache file path and that file's last write time.
 */
using System;

namespace QuasaDex.LazyLoading.Core
{
    public class NMCachedImage<TImage>
        where TImage : class
    {
        public TImage Image { get; set; }

        public string AbsoluteCacheFilePath { get; set; }

        public DateTime LastFileModificationDate { get; set; }
    }
}
