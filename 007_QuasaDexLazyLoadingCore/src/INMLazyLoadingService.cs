/*
 * The contract AbstractNMLazyLoadingService implements: loading into views with joining and
 * cancellation, cached loads, and cancelling loads for one view or all views.
 */
using System;
using System.Threading.Tasks;

namespace QuasaDex.LazyLoading.Core
{
    public interface INMLazyLoadingService<TImage, TImageView> where TImage : class where TImageView : class
    {
        Task LoadImageAsync(Uri imageUrl, TImageView imageView, bool scaleImage = true, Action<TImage> onImageSet = null, bool allowCachedResult = true, string cacheKeyPrefix = null, bool clearImageViewBeforeLoad = true, string backupKey = null);
        Task<TImage> LoadCachedImageAsync(Uri imageUrl, string cacheKeyPrefix = null);
        /// <summary>
        /// Cancels running loads for every view.
        /// </summary>
        void CancelLoading();
        void CancelLoading(TImageView imageView);
    }
}
