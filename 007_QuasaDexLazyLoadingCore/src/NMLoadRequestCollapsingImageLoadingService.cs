/*
 * Decodes image files at a requested size. Subclasses do the decoding itself, and every request
 * goes through a task collapser keyed by file path and size.
 */
using System.Threading;
using System.Threading.Tasks;
using QuasaDex.Misc.Core;

namespace QuasaDex.LazyLoading.Core
{
    public abstract class NMLoadRequestCollapsingImageLoadingService<TImage> : INMImageLoadingService<TImage>
        where TImage : class
    {
        private readonly NMTaskCollapser<TImage> _taskCollapser = new NMTaskCollapser<TImage>("NMLoadRequestCollapser");
        protected abstract Task<TImage> DoLoadImage(string filePath, NMImageSize size, CancellationToken cancellationToken);

        #region INMImageLoadingService implementation

        public Task<TImage> LoadImage(string filePath, NMImageSize size, CancellationToken cancellationToken)
        {
            // The subclass load receives no cancellation token; only RunCollapsed sees the
            // caller's token.
            return _taskCollapser.RunCollapsed(
                GetCollapseKey(filePath, size),
                () => DoLoadImage(filePath, size, default(CancellationToken)),
                cancellationToken);
        }

        #endregion

        protected virtual string GetCollapseKey(string filePath, NMImageSize size)
        {
            // For /data/temp/a.png at 120x80 the key is /data/temp/a.png_120-80.
            return $"{filePath}_{size.Width}-{size.Height}";
        }
    }
}
