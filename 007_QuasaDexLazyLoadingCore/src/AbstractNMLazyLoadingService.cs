/*
 * Loads images into platform views asynchronously and keeps at most one running load per view, in
 * a dictionary guarded by a lock on that dictionary. Each LoadImageAsync call either joins the
 * view's running load or cancels that load and starts a new one. A null URL only cancels the
 * view's load and clears the view. Subclasses supply the platform hooks: view preparation, view
 * size, the actual load and resize, and image assignment. Each load's task removes its own entry
 * when it finishes, and a failed load can fall back to a cached copy stored under a backup key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuasaDex.Misc.Core.Logging;

namespace QuasaDex.LazyLoading.Core
{
    public abstract class AbstractNMLazyLoadingService<TImage, TImageView> : INMLazyLoadingService<TImage, TImageView>
        where TImage : class
        where TImageView : class
    {
        private const string LogTag = "AbstractNMLazyLoadingService";
        /// <summary>
        /// Maps each view to its one current request. All access locks on this dictionary, and
        /// Monitor locks are reentrant, so the helpers can lock it again while
        /// LoadImageInternalAsync already holds it.
        /// </summary>
        private readonly IDictionary<TImageView, LoadRequest> _currentLoadRequests;

        protected AbstractNMLazyLoadingService()
        {
            _currentLoadRequests = new Dictionary<TImageView, LoadRequest>();
        }

        /// <summary>
        /// Holds the parameters one load was started with, which are compared when a later call
        /// might join it, plus the task callers await and the source that cancels the load.
        /// </summary>
        private class LoadRequest
        {
            public TImageView ImageView { get; set; }
            public NMImageSize ImageSize { get; set; }
            public Uri SourceUri { get; set; }
            public bool AllowCachedResult { get; set; }
            public string CacheKeyPrefix { get; set; }
            public bool ClearImageViewBeforeLoad { get; set; }
            public string BackupKey { get; set; }
            public Action<TImage> OnImageSet { get; set; }
            public Task Task { get; set; }
            public CancellationTokenSource CancellationTokenSource { get; set; }
            public CancellationToken CancellationToken => CancellationTokenSource.Token;
        }

        //
        // Abstract
        //

        protected abstract void PrepareImageViewForLoadRequest(TImageView imageView, int loadRequestIdentifier);
        protected abstract void PrepareImageViewForLoadRequestCancellation(TImageView imageView);
        protected abstract NMImageSize GetSizeOfImageView(TImageView imageView);
        protected abstract Task<TImage> LoadAndResizePlatformImageAsync(Uri url, NMImageSize size, bool allowCachedResult, string cacheKeyPrefix, string backupKey, CancellationToken cancellationToken);
        protected abstract void AssignImageToImageView(TImage image, TImageView imageView, int loadRequestIdentifier = 0);

        //
        // Implementation
        //

        public async Task LoadImageAsync(Uri imageUrl, TImageView imageView, bool scaleImage = true, Action<TImage> onImageSet = null, bool allowCachedResult = true, string cacheKeyPrefix = null, bool clearImageViewBeforeLoad = true, string backupKey = null)
        {
            try
            {
                // Failures from the load, including a failed platform load, land in the catch
                // below; cancellation is already swallowed inside StartLoadRequest, as is the
                // failure of a load that was cancelled or replaced by a newer request for the view,
                // so no fallback overwrites the newer request's image.
                await LoadImageInternalAsync(imageUrl, imageView, scaleImage, onImageSet, allowCachedResult, cacheKeyPrefix, clearImageViewBeforeLoad, backupKey);
            }
            catch (Exception)
            {
                // Every caller awaiting the failed task reaches this catch, so callers that joined
                // one load and passed a backup key each run their own fallback. Without a key, the
                // original exception is rethrown.
                if (!string.IsNullOrEmpty(backupKey))
                {
                    int loadRequestIdentifier = GetLoadRequestIdentifier(imageUrl);
                    PrepareImageViewForLoadRequest(imageView, loadRequestIdentifier);
                    // The backup key is passed as the cache key prefix, with an empty size and a
                    // token that is never cancelled. This load is therefore not in the dictionary
                    // and cannot be stopped by CancelLoading, and a failure here leaves
                    // LoadImageAsync.
                    var image = await LoadCachedImageAsync(imageUrl, backupKey);
                    AssignImageToImageView(image, imageView, loadRequestIdentifier);
                }
                else
                {
                    throw;
                }
            }
        }

        private Task LoadImageInternalAsync(Uri imageUrl, TImageView imageView, bool scaleImage = true, Action<TImage> onImageSet = null, bool allowCachedResult = true, string cacheKeyPrefix = null, bool clearImageViewBeforeLoad = true, string backupKey = null)
        {
            // The subclass hooks and the synchronous start of StartLoadRequest, up to its first
            // await, all run under this lock. This keeps a second call for the same view from
            // slipping in between the lookup, the cancellation and the registration.
            lock (_currentLoadRequests)
            {
                //
                // Create identifier for current load request and prepare image view for that load request
                //
                int loadRequestIdentifier = GetLoadRequestIdentifier(imageUrl);
                // The view is prepared even when the call goes on to join a running load or to
                // clear the view for a null URL, and a null URL gives identifier 0.
                PrepareImageViewForLoadRequest(imageView, loadRequestIdentifier);

                //
                // Check if avtive load reqest is already in progress to save bandwidth and CPU time for Image scaling
                //
                LoadRequest loadRequest;
                // A match needs the same URI, the size the view needs now and the same cache flag.
                // A joining caller's callback, prefix, clear flag and backup key are ignored.
                // Example: if the view grew from 100x100 to 200x200 since the load began, the
                // sizes differ and the load is replaced.
                if (TryGetLoadRequest(imageView, imageUrl, scaleImage, allowCachedResult, out loadRequest))
                {
                    NMLog.Log(LogTag, "joining running load request for image view {0} from {1} with scaling {2}", imageView.GetHashCode(), imageUrl, scaleImage);
                    return loadRequest.Task;
                }

                if (imageUrl == null)
                {
                    //
                    // Special case: if nil URL provided, we cancel loading now, remove image from container and return, but no new load request will be sent
                    //

                    NMLog.Log(LogTag, "clearing image from image view {0} because load for null url was requested", imageView.GetHashCode());
                    // Nothing is added to the dictionary here, so the next call for this view
                    // starts a fresh load.
                    CancelLoading(imageView);
                    AssignImageToImageView(null, imageView);
                    return Task.FromResult(true);
                }
                else
                {
                    //
                    // If not, send new request
                    //
                    NMLog.Log(LogTag, "loading image for image view {0} from {1} with scaling {2}", imageView.GetHashCode(), imageUrl, scaleImage);
                    loadRequest = CancelAndRequeueLoadForImageView(imageView, imageUrl, scaleImage, allowCachedResult, cacheKeyPrefix, clearImageViewBeforeLoad, backupKey, onImageSet);
                    // Task is set before the lock is released, so a caller that joins this request
                    // never sees it unset.
                    loadRequest.Task = StartLoadRequest(loadRequest);
                    loadRequest.Task.ContinueWith((previousTask) =>
                    {
                        if (previousTask.Status == TaskStatus.RanToCompletion || previousTask.Status == TaskStatus.Faulted)
                        {
                            lock (_currentLoadRequests)
                            {
                                LoadRequest currentLoadRequest;
                                // The entry is removed only if it is still this request. Otherwise
                                // a replaced load that finishes late would remove the newer
                                // request, which could then no longer be joined or cancelled.
                                if (_currentLoadRequests.TryGetValue(loadRequest.ImageView, out currentLoadRequest) && currentLoadRequest == loadRequest)
                                {
                                    _currentLoadRequests.Remove(loadRequest.ImageView);
                                }
                            }
                        }
                    });
                    return loadRequest.Task;
                }
            }
        }

        /// <summary>
        /// Runs one request's load and assigns the result to its view. Cancellation is logged and
        /// ends the task normally, while any other failure faults the task.
        /// </summary>
        private async Task StartLoadRequest(LoadRequest loadRequest)
        {
            if (loadRequest.ClearImageViewBeforeLoad)
            {
                AssignImageToImageView(null, loadRequest.ImageView);
            }

            try
            {
                if (loadRequest.SourceUri != null)
                {
                    TImage loadedImage = await LoadAndResizePlatformImageAsync(loadRequest.SourceUri, loadRequest.ImageSize, loadRequest.AllowCachedResult, loadRequest.CacheKeyPrefix, loadRequest.BackupKey, loadRequest.CancellationToken);
                    // A load that finishes after its request was cancelled or replaced stops here,
                    // so its image never overwrites the view's newer content.
                    loadRequest.CancellationToken.ThrowIfCancellationRequested();
                    int loadRequestIdentifier = GetLoadRequestIdentifier(loadRequest.SourceUri);
                    AssignImageToImageView(loadedImage, loadRequest.ImageView, loadRequestIdentifier);

                    if (loadRequest.OnImageSet != null)
                    {
                        // The callback belongs to the caller that created the request. If it
                        // throws, or if assignment throws, the task faults and the backup fallback
                        // can run.
                        loadRequest.OnImageSet(loadedImage);
                    }
                }
            }
            catch (Exception exception) when (exception is OperationCanceledException || loadRequest.CancellationToken.IsCancellationRequested)
            {
                NMLog.Log(LogTag, "load cancelled for image view {0} from {1} for image size {2}", loadRequest.ImageView.GetHashCode(), loadRequest.SourceUri, loadRequest.ImageSize);
            }
        }

        /// <summary>
        /// Skips the per-view dictionary and requests the cached result at an empty size. Its token
        /// source is never cancelled, so CancelLoading cannot stop this load.
        /// </summary>
        public Task<TImage> LoadCachedImageAsync(Uri url, string cacheKeyPrefix = null)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;
            return LoadAndResizePlatformImageAsync(url, new NMImageSize(), true, cacheKeyPrefix, null, cancellationToken);
        }

        public void CancelLoading()
        {
            CancelLoading(null);
        }

        public void CancelLoading(TImageView imageView)
        {
            lock (_currentLoadRequests)
            {
                ICollection<TImageView> imageViews = _currentLoadRequests.Keys;
                var imageViewsToRemove = new List<TImageView>();
                // Matching keys are collected here and removed after the loop, because modifying a
                // dictionary while enumerating its keys throws.
                foreach (var activeLoadRequestImageView in imageViews)
                {
                    if (imageView == null || activeLoadRequestImageView.Equals(imageView))
                    {
                        // The subclass hook runs before the token is cancelled, while the entry
                        // still exists.
                        PrepareImageViewForLoadRequestCancellation(activeLoadRequestImageView);
                        _currentLoadRequests[activeLoadRequestImageView].CancellationTokenSource.Cancel();
                        imageViewsToRemove.Add(activeLoadRequestImageView);
                    }
                }

                foreach (var key in imageViewsToRemove)
                {
                    _currentLoadRequests.Remove(key);
                }
            }
        }

        private bool TryGetLoadRequest(TImageView imageView, Uri imageUri, bool scaleImage, bool allowCachedResult, out LoadRequest loadRequest)
        {
            lock (_currentLoadRequests)
            {
                if (_currentLoadRequests.TryGetValue(imageView, out loadRequest) && IsLoadRequestIdentical(loadRequest, imageView, imageUri, scaleImage, allowCachedResult))
                {
                    return true;
                }

                loadRequest = null;
                return false;
            }
        }

        private bool IsLoadRequestIdentical(LoadRequest loadRequest, TImageView imageView, Uri imageUri, bool scaleImage, bool allowCachedResult)
        {
            NMImageSize requiredImageSize = GetRequiredImageSize(imageView, scaleImage);

            // NMImageSize is a struct, so Equals compares Width and Height by value, and two
            // unscaled requests at 0x0 match.
            bool isImageSizeMatch = loadRequest.ImageSize.Equals(requiredImageSize);
            bool isSourceUriMatch = loadRequest.SourceUri == imageUri;
            bool isAllowCachedResultMatch = loadRequest.AllowCachedResult == allowCachedResult;
            return isSourceUriMatch && isImageSizeMatch && isAllowCachedResultMatch;
        }

        private LoadRequest CancelAndRequeueLoadForImageView(TImageView imageView, Uri imageUri, bool scaleImage, bool allowCachedResult, string cacheKeyPrefix, bool clearImageViewBeforeLoad, string backupKey, Action<TImage> onImageSet)
        {
            lock (_currentLoadRequests)
            {
                LoadRequest existingLoadRequest;
                if (_currentLoadRequests.TryGetValue(imageView, out existingLoadRequest))
                {
                    // The old request's token is cancelled and its entry is replaced. Its late
                    // completion is then ignored by both the token check in StartLoadRequest and
                    // the identity check in the continuation.
                    existingLoadRequest.CancellationTokenSource.Cancel();
                    _currentLoadRequests.Remove(imageView);
                }

                var loadRequest = new LoadRequest
                {
                    ImageView = imageView,
                    ImageSize = GetRequiredImageSize(imageView, scaleImage),
                    SourceUri = imageUri,
                    AllowCachedResult = allowCachedResult,
                    CacheKeyPrefix = cacheKeyPrefix,
                    ClearImageViewBeforeLoad = clearImageViewBeforeLoad,
                    BackupKey = backupKey,
                    OnImageSet = onImageSet,
                    CancellationTokenSource = new CancellationTokenSource()
                };

                _currentLoadRequests[imageView] = loadRequest;
                return loadRequest;
            }
        }

        private NMImageSize GetRequiredImageSize(TImageView imageView, bool scaleImage)
        {
            // Without scaling, or without a view, the empty 0x0 size is requested, which
            // NMImageSize reports as not valid.
            return (imageView != null && scaleImage) ? GetSizeOfImageView(imageView) : new NMImageSize();
        }

        private int GetLoadRequestIdentifier(Uri url)
        {
            // Uses the string hash of the absolute URI, so equal URLs give equal identifiers, and
            // a null URL gives 0.
            return url != null ? url.AbsoluteUri.GetHashCode() : 0;
        }
    }
}
